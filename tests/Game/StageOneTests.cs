using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxteTia.Aeternum;
using IxteTia.Escapement;
using IxteTia.Escapement.Ballistics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace IxteTia.Tests.Game
{
    using Engine = IxteTia.Escapement.Engine;

    // Play Game on Normal as the trial plays it: Stage 1 to its end, the hit rules of Normal, graze and kill scoring.
    [Collection("Game")]
    public class StageOneTests
    {
        static readonly BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// The static instance holding the live bullet list, read through reflection.
        /// </summary>
        static readonly FieldInfo bulletManager = typeof(BulletManager).GetField("instance", Private);
        /// <summary>
        /// Standing still and the eight directions.
        /// </summary>
        static readonly Keys[][] moves = { new Keys[0], new[] { Keys.Up }, new[] { Keys.Down }, new[] { Keys.Left }, new[] { Keys.Right },
            new[] { Keys.Up, Keys.Left }, new[] { Keys.Up, Keys.Right }, new[] { Keys.Down, Keys.Left }, new[] { Keys.Down, Keys.Right } };
        readonly GameRun run;

        public StageOneTests(GameRun run) => this.run = run;

        static T Get<T>(object o, string field) => (T)o.GetType().GetField(field, Private).GetValue(o);

        // A player holding fire who steps where the enemy bullets will not be in the next quarter second, keeping to the left middle.
        static Keys[] Dodge()
        {
            // Only enabled hostile or neutral bullets can hit the player.
            var hostile = Get<List<Bullet>>(bulletManager.GetValue(null), "bullets").Where(b => b.IsEnabled && (b.Definition.Owner & (Owner.Hostile | Owner.Neutral)) != 0).ToList();
            var p = Session.Player.Position;
            return moves.OrderByDescending(keys =>
            {
                // Up is -Y, so Y grows downward.
                var dir = keys.Aggregate(Vector2.Zero, (v, k) => v + (k == Keys.Up ? -Vector2.UnitY : k == Keys.Down ? Vector2.UnitY : k == Keys.Left ? -Vector2.UnitX : Vector2.UnitX));
                // Diagonals are normalised to move at the same speed as straight moves.
                if (dir != Vector2.Zero) dir.Normalize();
                // Capped at 1.5, so all far-off bullets rate the same and the pull toward the left
                // middle decides.
                float worst = 1.5f;
                // Looks 0.05 to 0.3 s ahead. The player moves at 5 units/s only for the 0.1 s the
                // keys are held, while bullets go straight on at their speed and angle.
                for (float dt = 0.05f; dt <= 0.3f; dt += 0.05f)
                    foreach (var b in hostile)
                        worst = Math.Min(worst, Vector2.Distance(p + dir * 5f * Math.Min(dt, 0.1f),
                            b.BulletPosition + new Vector2(MathF.Cos(b.BulletDirection), MathF.Sin(b.BulletDirection)) * b.BulletSpeed * dt));
                // A small pull toward (2, 0): being 4 units away costs 0.2 of clearance.
                return worst - 0.05f * Vector2.Distance(p + dir * 0.5f, new Vector2(2f, 0f));
            }).First().Append(Keys.LeftControl).ToArray();
        }

        void StartNormal()
        {
            Assert.True(run.ToMainMenu());
            LoadingScene.Load(PlayerIndex.One, true, new GameplayScene(new GameStartDescription { Mode = GameMode.Normal, StartLives = 3 }));
            Assert.True(run.RunUntil(() => GameRun.IsTopActive<GameplayScene>() && Session.IsActive, 20));
        }

        void BackToMenu()
        {
            LoadingScene.Load(PlayerIndex.One, true, new MainMenuBackgroundScene(), new LogoScene(), new MainMenu());
            Assert.True(run.ToMainMenu());
        }

        [Fact]
        public void TrialStageOneFromPlayGameEndsWithTheDemoDialogueBackAtTheMenu()
        {
            Assert.True(run.ToMainMenu());
            Assert.True(AeternumGame.IsTrialMode);
            // A first run makes Play Game ask the tutorial question answered below.
            Options.IsFirstRun = true;
            // Counted before the run, to show below that the trial adds no record.
            int records = ScoreManager.Records[(int)GameMode.Normal][(int)GameDifficulty.Normal].Count(r => r.Score > 0);
            run.Choose("Play Game");
            run.Choose("Nah, I'm ready to play!");
            run.Choose("Normal");
            Assert.True(run.RunUntil(() => GameRun.IsTopActive<GameplayScene>() && Session.IsActive, 20));
            Assert.Equal((3, 0), (Session.Lives, Session.Player.Power));
            var stage = Assert.IsType<Stage01>(Get<object>(typeof(Session).GetField("instance", Private).GetValue(null), "stage"));
            var bosses = new HashSet<string>();
            var bonuses = new HashSet<string>();
            object lastDialogue = null;

            // Capped at 600 s of play in 7-frame steps, so a stuck run fails instead of hanging.
            for (float t = 0; t < 600 && !GameRun.IsTopActive<MainMenu>(); t += 7 / 60f)
            {
                Assert.False(Engine.TopScene is GameOverScene);
                if (GameRun.IsTopActive<DialogueScene>())
                {
                    lastDialogue = Get<object>(Engine.TopScene, "dialogue");
                    run.Press(Keys.Space);
                }
                else if (Session.IsActive && GameRun.IsTopActive<GameplayScene>())
                {
                    if (Session.IsBossBattle) bosses.Add(Session.CurrentBoss.GetType().Name);
                    // Every bonus label text seen is kept, so the spell-card bonus shown at any
                    // time can be checked.
                    bonuses.Add(((IxteTia.Escapement.Components.Text)Get<object>(typeof(HudLayer).GetField("instance", Private).GetValue(null), "bonusLabel")).DisplayText);
                    run.Hold(0.1f, Dodge());
                }
                else
                    run.Run(7 / 60f);
            }

            Assert.True(GameRun.IsTopActive<MainMenu>());
            Assert.False(Session.IsActive);
            Assert.Equal(new[] { "Archibald", "Candynce" }, bosses.OrderBy(b => b));
            Assert.Contains(bonuses, b => b == "Bonus Failed" || b.StartsWith("Spell Bonus +"));
            Assert.Same(Get<object>(stage, "dialogueCandynceDemoWin"), lastDialogue);
            // The run must reach 100000 and cannot pass the high score.
            Assert.InRange(ScoreManager.Score, 100000, ScoreManager.HiScore);
            Assert.Equal(records, ScoreManager.Records[(int)GameMode.Normal][(int)GameDifficulty.Normal].Count(r => r.Score > 0)); // no record in trial
        }

        // A player who stands still at the start is hit by the first wave's aimed shots; what the hit costs depends on Panics and power.
        [Theory]
        [InlineData(3, 0, 2, 0, false)] // a Panic raises the shield
        [InlineData(0, 100, 0, 0, false)] // no Panic: a death bomb spends the power, the player respawns
        [InlineData(0, 0, 0, 0, true)] // neither: game over
        public void AHitInNormalCostsAPanicThenThePowerThenTheGame(int lives, int power, int livesAfter, int powerAfter, bool gameOver)
        {
            StartNormal();
            Session.Lives = lives;
            Session.Player.Power = power;
            var player = Session.Player;
            Assert.True(run.RunUntil(() => GameRun.IsTopActive<DialogueScene>(), 6));
            run.Press(Keys.Back);

            // Waits for any of the four results: a Panic spent, power spent, a respawn or game
            // over.
            Assert.True(run.RunUntil(() => Session.Lives < lives || Session.Player.Power < power || player.State == CharacterState.Spawning || Engine.TopScene is GameOverScene, 60));
            Assert.Equal((livesAfter, powerAfter), (Session.Lives, Session.Player.Power));
            // A spent Panic shows as an active bomb, the shield. With no Panic the player respawns
            // instead.
            Assert.Equal(lives > 0, player.Bomb.IsActive);
            Assert.Equal(lives == 0, player.State == CharacterState.Spawning);
            Assert.Equal(gameOver, Engine.TopScene is GameOverScene);
            if (gameOver)
            {
                run.RunUntil(() => GameRun.IsTopActive<GameOverScene>(), 2);
                run.Press(Keys.Down, Keys.Enter); // Exit
                Assert.True(run.ToMainMenu());
            }
            else
            {
                run.Run(2.5f); // the shield, or the time spent respawning, keeps the player standing there from further hits
                Assert.Equal(livesAfter, Session.Lives);
                Assert.True(GameRun.IsTopActive<GameplayScene>());
                BackToMenu();
            }
        }

        // Before the first wave: a shot grazing the player scores 10 (1 focused); one passing within the sum of the radii (0.04 m and
        // 0.1 m) grazes on its way in, then hits; holding fire on an enemy scores its hit and kill.
        [Theory]
        [InlineData(0.5f, true, Keys.None, 10, 1, 3)]
        [InlineData(0.5f, true, Keys.LeftShift, 1, 1, 3)]
        [InlineData(0.12f, true, Keys.None, 10, 1, 2)]
        [InlineData(0f, false, Keys.LeftControl, 1100, 0, 3)]
        public void GrazeAndKillScoreAsTheGameCountsThem(float offset, bool shoot, Keys held, long score, int graze, int lives)
        {
            StartNormal();
            run.Run(0.6f); // the player has spawned
            // Placed 4 m to the right, offset up or down by the given amount.
            var enemy = Session.AddEnemy<MajinNekoRed>(1, Session.Player.Position + new Vector2(4f, offset));
            run.Run(1.2f); // the enemy has spawned
            long score0 = ScoreManager.Score;
            if (shoot)
                BulletManager.Fire(new BulletDefinition { Owner = Owner.Hostile, Direction = new BulletValue(BulletValueType.Absolute, MathHelper.Pi), Speed = new BulletValue(BulletValueType.Absolute, 4f) }, enemy);
            // LeftControl holds fire for the kill case. Keys.None holds nothing, and LeftShift
            // focuses.
            run.Hold(1.2f, held);

            Assert.Equal(score, ScoreManager.Score - score0);
            Assert.Equal(graze, Session.Graze);
            Assert.Equal(lives, Session.Lives);
            BackToMenu();
        }

        // The player (0.04 m) touches a Majin Neko (0.2 m) closer than the sum of their radii.
        [Fact]
        public void PlayerTouchesACharacterWithinTheSumOfTheirRadii()
        {
            StartNormal();
            // The gap of 0.22 m is under the 0.24 m sum of the radii, so they touch. At 0.26 m
            // they do not.
            var enemy = Session.AddEnemy<MajinNekoRed>(1, Session.Player.Position + new Vector2(0.22f, 0f));
            Assert.True(Session.Player.CollideWith(enemy));
            enemy.Position = Session.Player.Position + new Vector2(0.26f, 0f);
            Assert.False(Session.Player.CollideWith(enemy));
            BackToMenu();
        }
    }
}
