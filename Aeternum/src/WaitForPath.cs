/*
 * A script instruction that stays incomplete until its enemy has expired or finished its whole
 * path.
 */
using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
    class WaitForPath : IInstruction
    {
        Enemy enemy;

        public bool IsComplete
        {
            // Expiry also ends the wait, so a dead enemy never stalls the script.
            get { return enemy.IsExpired || enemy.Path.IsComplete; }
        }

        public WaitForPath(Enemy enemy)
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
