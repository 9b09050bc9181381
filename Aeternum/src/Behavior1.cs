using System.Collections.Generic;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// Wait, then move in to the first stop firing at a steady rate, hold there, and leave along the rest of the path
    /// </summary>
    class Behavior1 : EnemyBehavior
    {
        float charge;
        float rate;
        float speed;
        float hold;
        BulletDefinition shot;

        public Behavior1(Enemy enemy, float charge, float rate, float speed, float hold, BulletDefinition shot)
            : base(enemy)
        {
            this.charge = charge;
            this.rate = rate;
            this.speed = speed;
            this.hold = hold;
            this.shot = shot;
        }

        public override IEnumerator<IInstruction> Execute()
        {
            yield return new WaitForSeconds(charge);

            // Fire is set before the first move, so shots come on the way in. With immediate
            // false, the first shot comes one full period later.
            enemy.SetAutoFire(rate, shot, true, false);
            enemy.Path.Next(speed);
            yield return new WaitForPathNode(enemy);

            yield return new WaitForSeconds(hold);

            // Autofire is never paused, so the enemy keeps firing while holding and leaving.
            while (!enemy.Path.IsComplete)
            {
                enemy.Path.Next(speed);
                yield return new WaitForPathNode(enemy);
            }

            enemy.Despawn();
        }
    }
}
