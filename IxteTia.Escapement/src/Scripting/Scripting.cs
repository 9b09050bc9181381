/*
 * Contracts for coroutine-style scripts. A Script yields instructions, and each instruction
 * exposes Update(dt), an IsComplete flag and an OnComplete hook. IScriptable objects raise
 * NotifyRemoved.
 */
using System;
using System.Collections.Generic;

namespace IxteTia.Escapement.Scripting
{
    public delegate IEnumerator<IInstruction> Script();

    public interface IInstruction
    {
        bool IsComplete { get; }

        void Update(float dt);

        void OnComplete();
    }

    public interface IScriptable
    {
        event EventHandler NotifyRemoved;
    }
}
