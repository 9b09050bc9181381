/*
 * Countdown instruction: Update subtracts each time step, and it is complete once the remaining
 * time is zero or below, e.g. 1 second at 0.25 steps completes after 4 updates.
 */
using System.Runtime.CompilerServices;

namespace IxteTia.Escapement.Scripting
{
    public class WaitForSeconds : IInstruction
    {
        private float time;

        public bool IsComplete { get { return time <= 0; } }

        /// <summary>
        /// Resets the time and returns the same instance, so one object can be reused as wait[2f].
        /// </summary>
        public WaitForSeconds this [float time] {
            get {
                this.time = time;
                return this;
            }
        }

        public WaitForSeconds ()
        {
        }

        public WaitForSeconds (float time)
        {
            this.time = time;
        }

        public void Update (float dt)
        {
            time -= dt;
        }

        public void OnComplete ()
        {
        }

        public WaitForSeconds Reset (float time)
        {
            this.time = time;
            return this;
        }

    }
}
