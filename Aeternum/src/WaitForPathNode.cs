/*
 * A script instruction that stays incomplete until its enemy expires or its path reports a node
 * reached.
 */
using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
    class WaitForPathNode : IInstruction
    {
        Enemy enemy;

        public bool IsComplete
        {
            get { return enemy.IsExpired || enemy.Path.IsNodeReached; }
        }

        public WaitForPathNode(Enemy enemy)
        {
            this.enemy = enemy;
        }

        /// <summary>
        /// Update and OnComplete are empty, so all the waiting happens through IsComplete.
        /// </summary>
        public void Update(float dt)
        {
        }

        public void OnComplete()
        {
        }
    }
}
