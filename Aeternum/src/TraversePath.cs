using System.Collections.Generic;
using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// Wait, then walk the enemy along its whole path, a node at a time; optionally remove it at the end
    /// </summary>
    class TraversePath : EnemyBehavior
    {
        float delay;
        float duration;
        bool removeAtEnd;

        public TraversePath(Enemy enemy, float delay, float duration, bool removeAtEnd)
            : base(enemy)
        {
            this.delay = delay;
            this.duration = duration;
            this.removeAtEnd = removeAtEnd;
        }

        /// <summary>
        /// Waits the delay once, then starts each node leg with the given duration and holds until
        /// that node is reached. A path whose IsComplete never turns true, such as WaypointLoop,
        /// never gets to the removal.
        /// </summary>
        public override IEnumerator<IInstruction> Execute()
        {
            yield return new WaitForSeconds(delay);

            while (!enemy.Path.IsComplete)
            {
                enemy.Path.Next(duration);
                yield return new WaitForPathNode(enemy);
            }

            if (removeAtEnd)
            {
                enemy.RemoveSelf();
            }
        }
    }
}
