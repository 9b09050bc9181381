/*
 * Drives one enemy from node to node. After delay it moves to its first node. Then, for as long as
 * path remains, it fires at rate for hold seconds, pauses the fire and moves on to the next node.
 * It despawns once the path is complete.
 */
using System.Collections.Generic;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// Wait, then go from node to node, stopping at each one to fire
    /// </summary>
    class Behavior3 : EnemyBehavior
    {
        float delay;
        float speed;
        float hold;
        float rate;
        BulletDefinition shot;

        public Behavior3(Enemy enemy, float delay, float speed, float hold, float rate, BulletDefinition shot)
            : base(enemy)
        {
            this.delay = delay;
            this.speed = speed;
            this.hold = hold;
            this.rate = rate;
            this.shot = shot;
        }

        public override IEnumerator<IInstruction> Execute()
        {
            yield return new WaitForSeconds(delay);

            enemy.Path.Next(speed);
            yield return new WaitForPathNode(enemy);

            // If the first node is already the end of the path, the loop never runs and this enemy
            // never fires.
            while (!enemy.Path.IsComplete)
            {
                enemy.SetAutoFire(rate, shot, true, true);
                yield return new WaitForSeconds(hold);

                enemy.PauseAutoFire();
                enemy.Path.Next(speed);
                yield return new WaitForPathNode(enemy);
            }

            enemy.Despawn();
        }
    }
}
