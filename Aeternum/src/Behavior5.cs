/*
 * Drives one enemy that starts auto-fire after charge seconds. It then steps along its path one
 * node at a time. After reaching each node, the last one included, it waits linger seconds. It
 * despawns when the path is complete.
 */
using System.Collections.Generic;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// Wait, then follow the path one node per shot, lingering at each node
    /// </summary>
    class Behavior5 : EnemyBehavior
    {
        float charge;
        float rate;
        float linger;
        BulletDefinition shot;

        public Behavior5(Enemy enemy, float charge, float rate, float linger, BulletDefinition shot)
            : base(enemy)
        {
            this.charge = charge;
            this.rate = rate;
            this.linger = linger;
            this.shot = shot;
        }

        public override IEnumerator<IInstruction> Execute()
        {
            yield return new WaitForSeconds(charge);

            enemy.SetAutoFire(rate, shot, true, false);

            while (!enemy.Path.IsComplete)
            {
                // The same rate value is given to SetAutoFire and to Path.Next, so changing it
                // alters both the firing and every leg of movement.
                enemy.Path.Next(rate);
                yield return new WaitForPathNode(enemy);
                yield return new WaitForSeconds(linger);
            }

            enemy.Despawn();
        }
    }
}
