/*
 * Tests the stage-script building blocks on their own: BossPhaseWait, the numbered enemy behaviour
 * commands run by a ScriptManager on a bare Scene, and path cloning. Behaviour tests step the
 * enemy and the scripts together at 60 steps a second. Shots go through the static BulletManager
 * and are counted through the shared counted definition. BulletManager is cleared afterwards so
 * later tests start without these shots.
 */
using System.Linq;
using IxteTia.Aeternum;
using IxteTia.Escapement;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Scripting;
using IxteTia.Escapement.Utility;
using Microsoft.Xna.Framework;
using Xunit;

namespace IxteTia.Tests.Game
{
    // The stage-script classes: the boss-phase wait and the enemy behaviour commands (fire through the game's BulletManager).
    [Collection("Game")]
    public class StageScriptTests
    {
        // Every shot fired with this definition adds 1 to its source's BulletSpeedPrevious (a Sequence value), so that counts the shots.
        static readonly BulletDefinition counted = new BulletDefinition
        {
            Owner = Owner.Enemy,
            Direction = new BulletValue(BulletValueType.Absolute, 0f),
            Speed = new BulletValue(BulletValueType.Sequence, 1f)
        };

        /// <summary>
        /// With a 2 s limit, an active boss completes the wait only after 2.5 s; a Dead or TimedOut
        /// boss completes it at 0.5 s.
        /// </summary>
        [Theory]
        [InlineData(1.5f, CharacterState.Active, false)]
        [InlineData(2.5f, CharacterState.Active, true)]
        [InlineData(0.5f, CharacterState.Dead, true)]
        [InlineData(0.5f, CharacterState.TimedOut, true)]
        public void BossPhaseWaitEndsOnPhaseCompleteOrTimeOut(float elapsed, CharacterState state, bool complete)
        {
            // The indexer builds a wait from a boss and a time limit of 2 seconds.
            var wait = new BossPhaseWait()[new Boss { State = state }, 2f];
            wait.Update(elapsed);
            Assert.Equal(complete, wait.IsComplete);
        }

        /// <summary>
        /// Columns: behaviour number and the seconds between shots that behaviour is given.
        /// </summary>
        [Theory]
        [InlineData(1, 0.25f)]
        [InlineData(2, 0.1f)]
        [InlineData(3, 0.4f)]
        [InlineData(4, 0.05f)]
        [InlineData(5, 0.5f)]
        [InlineData(6, 0.2f)]
        public void BehaviorFiresItsShotAtItsRate(int behavior, float rate)
        {
            var scene = new Scene();
            // Forty waypoints at x 10, alternating between y 0 and y 1, keep the enemy moving for
            // the whole test.
            var enemy = scene.Add(new Enemy { Path = new WaypointPath(Ease.Linear, Enumerable.Range(0, 40).Select(i => new Vector2(10, i % 2))) });
            scene.ResolveEntityChanges();
            enemy.SetHealth(10);
            enemy.Spawn();
            var scripts = new ScriptManager(scene);
            scripts.Execute(Create(behavior, enemy, rate));

            Step(scripts, enemy, 1.5f); // spawning (1 s), moving in, warming up
            // Resetting the counter limits the count to the two seconds that follow.
            enemy.BulletSpeedPrevious = 0;
            Step(scripts, enemy, 2f);
            BulletManager.Clear();

            // Two seconds at a given interval give 2 / rate shots, plus or minus one; a rate of
            // 0.25 expects 8 and accepts 7 to 9.
            Assert.InRange(enemy.BulletSpeedPrevious, 2f / rate - 1, 2f / rate + 1);
        }

        // A clone goes on from where the original is: a chase from its current point, a vertical follow within its own bounds.
        [Fact]
        public void ClonedPathsKeepWhereTheyAreAndTheirBounds()
        {
            // Chasing toward (10, 0) from (5, 0) at speed 1 for one second reaches (6, 0); the
            // clone must report that point.
            var chase = new ChasePath(new Vector2(5f, 0f), new Entity(new Vector2(10f, 0f)), 1f);
            chase.Update(1f);
            Assert.Equal(new Vector2(6f, 0f), chase.Clone(null).Position);

            var follow = new FollowPathVertical(new Vector2(9f, 0f), new Entity(new Vector2(0f, 3f)), 10f, -1f, 1f, Ease.Linear).Clone(null);
            follow.Next(1f);
            follow.Update(2f);
            Assert.Equal(new Vector2(10f, 1f), follow.Position);
        }

        /// <summary>
        /// Each behaviour receives the same rate and the counted definition; any number other than
        /// 1 to 5 gives Behavior6.
        /// </summary>
        static Command Create(int behavior, Enemy e, float rate)
        {
            switch (behavior)
            {
                case 1: return new Behavior1(e, 0, rate, 0.5f, 10, counted);
                case 2: return new Behavior2(e, 1, 0.5f, 10, 0, rate, counted);
                case 3: return new Behavior3(e, 0, 0.5f, 10, rate, counted);
                case 4: return new Behavior4(e, 0.25f, 0.5f, 10, rate, counted);
                case 5: return new Behavior5(e, 0, rate, 0, counted);
                default: return new Behavior6(e, 0, 0.5f, 0.5f, 10, rate, counted);
            }
        }

        /// <summary>
        /// Sixty steps per simulated second, so 1.5 s is 90 steps; the enemy is updated before its
        /// scripts in each step.
        /// </summary>
        static void Step(ScriptManager scripts, Enemy enemy, float seconds)
        {
            for (int i = 0; i < seconds * 60; i++)
            {
                enemy.Update();
                scripts.Update();
            }
        }
    }
}
