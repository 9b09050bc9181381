/*
 * Checks that a command whose Execute yields a single wait instruction completes once that wait is
 * over, for plain, indexed, all-of, any-of and nested waits. Each case builds its instruction
 * through Wait and hands it to a Waiting command run by a ScriptManager bound to a fresh Scene. It
 * then steps the scene clock before the manager, a quarter second at a time, until the command
 * completes or ten seconds pass.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using IxteTia.Escapement;
using IxteTia.Escapement.Scripting;
using Xunit;

namespace IxteTia.Tests.Engine
{
    public class ScriptTests
    {
        class Waiting : Command
        {
            public IInstruction Wait;
            public override IEnumerator<IInstruction> Execute() { yield return Wait; }
        }

        static IInstruction Wait(string kind)
        {
            switch (kind)
            {
                case "seconds": return new WaitForSeconds(1f);
                // The indexer form is expected to end at 1.5 seconds, as its InlineData row
                // asserts.
                case "indexer": return new WaitForSeconds()[1.5f];
                case "all": return new WaitForAllOf(new WaitForSeconds(1f), new WaitForSeconds(2f));
                case "any": return new WaitForAnyOf(new WaitForSeconds(5f), new WaitForSeconds(0.5f));
                // The nested case: all-of 1 and 3 ends at 3, and any-of that and 2 ends at 2, the
                // expected time.
                default: return new WaitForAnyOf(new WaitForAllOf(new WaitForSeconds(1f), new WaitForSeconds(3f)), new WaitForSeconds(2f));
            }
        }

        // Steps the scene's clock and the script manager as a stage does; a command may lag a frame or two behind its wait.
        [Theory]
        [InlineData("seconds", 1f)]
        [InlineData("indexer", 1.5f)]
        [InlineData("all", 2f)]
        [InlineData("any", 0.5f)]
        [InlineData("nested", 2f)]
        public void CommandEndsWhenItsWaitIsOver(string kind, float seconds)
        {
            const float dt = 0.25f;
            var scene = new Scene();
            var scripts = new ScriptManager(scene);
            Command command = scripts.Execute(new Waiting { Wait = Wait(kind) });
            float time = 0;
            // The 10-second cap ends a command that never completes; time then sits well past
            // every expected range, so the assert fails instead of the loop running forever.
            while (!command.IsComplete && time < 10f)
            {
                scene.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(dt)), false, false);
                scripts.Update();
                time += dt;
            }
            // With dt 0.25 the bound allows two extra steps, e.g. 0.5 to 1.0 for the any case.
            Assert.InRange(time, seconds, seconds + 2 * dt);
        }
    }
}
