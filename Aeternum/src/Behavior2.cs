/*
 * Drives one enemy through a fixed script. After an optional delay, the enemy moves to its first
 * path node. It then fires in count rounds: each round turns auto-fire on for duration seconds and
 * pauses it for pause seconds. Finally it walks the rest of the path and despawns. Each yield
 * hands an instruction to the scripting runner, which resumes the method only once that
 * instruction is complete.
 */
using System.Collections.Generic;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// Move in, fire a number of bursts with pauses between them, then move on
    /// </summary>
    class Behavior2 : EnemyBehavior
    {
        float count;
        float speed;
        float duration;
        float pause;
        float period;
        BulletDefinition shot;
        float delay;

        public Behavior2(Enemy enemy, float count, float speed, float duration, float pause, float period, BulletDefinition shot, float delay = 0)
            : base(enemy)
        {
            this.count = count;
            this.speed = speed;
            this.duration = duration;
            this.pause = pause;
            this.period = period;
            this.shot = shot;
            this.delay = delay;
        }

        public override IEnumerator<IInstruction> Execute()
        {
            yield return new WaitForSeconds(delay);

            enemy.Path.Next(speed);
            yield return new WaitForPathNode(enemy);

            // Because count is a float, a fractional value runs the next whole number of rounds:
            // with 2.5, i takes 0, 1 and 2, which gives three bursts. A count of zero or less
            // skips firing entirely.
            for (int i = 0; i < count; i++)
            {
                enemy.SetAutoFire(period, shot, true, true);
                yield return new WaitForSeconds(duration);

                // Every round ends with a pause, so the last burst is also paused before the enemy
                // moves on.
                enemy.PauseAutoFire();
                yield return new WaitForSeconds(pause);
            }

            while (!enemy.Path.IsComplete)
            {
                enemy.Path.Next(speed);
                yield return new WaitForPathNode(enemy);
            }

            enemy.Despawn();
        }
    }
}
