/*
 * Drives one enemy that holds fire until it reaches its first node. The wait is delay plus warmup
 * seconds, so delay just adds to warmup. chargeup is passed to Path.Next for every leg, not only
 * the first. Auto-fire then stays on through each hold and each later leg until the enemy despawns
 * at the end of the path.
 */
using System.Collections.Generic;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// Warm up, charge in to the first node and start firing, then keep firing along the path, stopping a while at each node
    /// </summary>
    class Behavior4 : EnemyBehavior
    {
        float warmup;
        float chargeup;
        float hold;
        float period;
        BulletDefinition shot;
        float delay;

        public Behavior4(Enemy enemy, float warmup, float chargeup, float hold, float period, BulletDefinition shot, float delay = 0)
            : base(enemy)
        {
            this.warmup = warmup;
            this.chargeup = chargeup;
            this.hold = hold;
            this.period = period;
            this.shot = shot;
            this.delay = delay;
        }

        public override IEnumerator<IInstruction> Execute()
        {
            yield return new WaitForSeconds(delay + warmup);

            enemy.Path.Next(chargeup);
            yield return new WaitForPathNode(enemy);

            // Auto-fire is set once here and never paused in this method, so firing carries on
            // while the enemy waits and while it moves.
            enemy.SetAutoFire(period, shot, true, true);

            while (!enemy.Path.IsComplete)
            {
                yield return new WaitForSeconds(hold);

                enemy.Path.Next(chargeup);
                yield return new WaitForPathNode(enemy);
            }

            enemy.Despawn();
        }
    }
}
