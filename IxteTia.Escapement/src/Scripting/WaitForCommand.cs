/*
 * Scripting instruction that waits until the wrapped command reports complete; its own Update does
 * nothing, so the command must progress elsewhere.
 */
namespace IxteTia.Escapement.Scripting
{
    public class WaitForCommand : IInstruction
    {
        private Command command;

        public bool IsComplete { get { return command.IsComplete; } }

        public WaitForCommand (Command command)
        {
            this.command = command;
        }

        public void Update (float dt)
        {
        }

        public void OnComplete ()
        {
        }
    }
}
