/*
 * Drives one enemy that waits delay seconds and moves to its first node. It then waits warmup
 * seconds there before starting auto-fire. It holds at the node for hold seconds while firing,
 * then walks the rest of the path and despawns. Nothing fires during the approach or the warmup.
 */
using System.Collections.Generic;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// Wait, move in to the first stop, warm up, then fire while holding there and on along the rest of the path
    /// </summary>
    class Behavior6 : EnemyBehavior
    {
        float delay;
        float warmup;
        float speed;
        float hold;
        float rate;
        BulletDefinition shot;

        public Behavior6(Enemy enemy, float delay, float warmup, float speed, float hold, float rate, BulletDefinition shot)
            : base(enemy)
        {
            this.delay = delay;
            this.warmup = warmup;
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
            yield return new WaitForSeconds(warmup);

            // Firing begins only here and is never paused, so it continues through the hold and
            // every remaining leg.
            enemy.SetAutoFire(rate, shot, true, true);
            yield return new WaitForSeconds(hold);

            while (!enemy.Path.IsComplete)
            {
                enemy.Path.Next(speed);
                yield return new WaitForPathNode(enemy);
            }

            enemy.Despawn();
        }
    }
}
