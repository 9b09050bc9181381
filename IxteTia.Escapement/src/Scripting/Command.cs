/*
 * Steps a script, a coroutine that yields instructions, a little on each Run. The enumerator is
 * created on the first Run. After that, each Run either updates the current instruction with dt,
 * or, once that instruction is null or complete, advances past any instructions already complete.
 * The command is complete when the enumerator ends or when OnNotifyRemoved is called.
 */
using System.Collections.Generic;
using System;

namespace IxteTia.Escapement.Scripting
{
    public class Command
    {
        public bool IsComplete { get; set; }
        Script script;
        IEnumerator<IInstruction> scriptEnumerator;

        public Command(){
            IsComplete = false;
            // The script is bound to the virtual Execute, whose base version yields nothing, so a
            // command built this way completes on its first Run.
            script = Execute;
        }

        public Command( Script script)
        {
            IsComplete = false;
            this.script = script;
        }

        public void OnNotifyRemoved(object sender, EventArgs e)
        {
            IsComplete = true;
            scriptEnumerator = null;
        }

        internal void Run(float dt)
        {
            if( IsComplete )
                return;

            if( scriptEnumerator == null )
                scriptEnumerator = script();

            if( scriptEnumerator.Current == null || scriptEnumerator.Current.IsComplete ) {
                do {
                    IsComplete = !scriptEnumerator.MoveNext();
                    // A null yield ends this Run and waits for the next call.
                    if( IsComplete || scriptEnumerator.Current == null )
                    {
                        break;
                    }
                }while( scriptEnumerator.Current.IsComplete );
            }
            else
                scriptEnumerator.Current.Update(dt);
        }

        public virtual IEnumerator<IInstruction> Execute()
        {
            yield break;
        }

        public virtual void Dispose()
        {
        }
    }
}
