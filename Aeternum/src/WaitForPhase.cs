/*
 * An instruction that completes only when the enemy reports its phase complete. Unlike the boss
 * wait, it has no time limit, and its Update does nothing.
 */
using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
    class WaitForPhase : IInstruction
    {
        Enemy enemy;

        public bool IsComplete
        {
            get { return enemy.IsPhaseComplete; }
        }

        public WaitForPhase(Enemy enemy)
        {
            this.enemy = enemy;
        }

        public void Update(float dt)
        {
        }

        public void OnComplete()
        {
        }
    }
}
