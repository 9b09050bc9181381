using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using IxteTia.Aeternum;
using IxteTia.Escapement;
using IxteTia.Escapement.Ballistics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace IxteTia.Tests.Game
{
    using Engine = IxteTia.Escapement.Engine;
    using Path = System.IO.Path;

    // The full game behind the purchase (a test's own call buys it): Normal to the credits, Arcade, Pacifist, Practice, Stages 2-4.
    // The runs last minutes of game time (stepped, not waited); the player is made unhittable through the game's own NoClip (as bosses use it) where survival
    // is not what is tested.
    [Collection("Game")]
    public class FullGameTests
    {
        /// <summary>
        /// Speed 0, so the shot stays where it is fired.
        /// </summary>
        static readonly BulletDefinition shot = new BulletDefinition { Owner = Owner.Enemy, Direction = new BulletValue(BulletValueType.Absolute, 0f), Speed = new BulletValue(BulletValueType.Absolute, 0f) };

        readonly GameRun run;
        readonly List<string> stages = new List<string>(), met = new List<string>();

        public FullGameTests(GameRun run) { this.run = run; }

        [Fact]
        public void NormalRunReachesTheCreditsAndSavesOneRecordAndTheUnlocks()
        {
            string records = Path.Combine(run.SaveFolder, "Aeternum", "records.xml"), options = Path.Combine(run.SaveFolder, "Aeternum", "options.xml");
            // Cleared first so that the run itself turns them on. The count in each stage name
            // shows this: "Stage01 0" up to "Stage04 3".
            Options.Stage02Unlocked = Options.Stage03Unlocked = Options.Stage04Unlocked = false;
            // Counted before the run, so only the one clear this run adds is checked, whatever
            // earlier runs saved.
            int clears = Clears(records);
            Start(() => { run.Choose("Play Game"); if (Engine.TopScene is FirstRunScene) run.Choose("Nah, I'm ready to play!"); run.Choose("Normal"); }, () =>
            {
                Assert.True(Play(() => stages.LastOrDefault() == "StageCredits 3", 1800, Keys.LeftControl));
                run.Run(2f);
                run.Press(Keys.Back);
                Assert.True(run.RunUntil(GameRun.IsTopActive<RecordsScene>, 5));
                Assert.Equal(new[] { "Stage01 0", "Stage02 1", "Stage03 2", "Stage04 3", "StageEndScene 3", "StageCredits 3" }, stages);
                Assert.Equal(clears + 1, Clears(records));
                // The private highlightRecord is the place of the record just saved.
                var place = (int)typeof(RecordsScene).GetField("highlightRecord", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Engine.TopScene);
                Assert.Equal("Clear", ScoreManager.Records[(int)GameMode.Normal][(int)GameDifficulty.Normal][place].Stage);
                // Spaces and newlines are removed so the three elements compare as one string,
                // whatever the indentation.
                Assert.Contains("<Stage02Unlocked>true</Stage02Unlocked><Stage03Unlocked>true</Stage03Unlocked><Stage04Unlocked>true", File.ReadAllText(options).Replace(" ", "").Replace("\n", ""));
                Assert.True(Engine.Scenes.Any(s => s is MainMenu));
                run.Press(Keys.Escape);
            });
        }

        // Arcade (lives by its menu, each hit costs a life and the power) and Pacifist (400 power, no shots or shields, hits cost
        // lives, Point items at the end of each boss phase); out of lives, a hit is game over.
        [Theory]
        [InlineData("Arcade Mode", 0, true, false)]
        [InlineData("Pacifist Mode", 400, false, true)]
        public void ArcadeAndPacifistKeepTheirHitRules(string mode, int power, bool armed, bool phasePoints)
        {
            Start(() => { run.Choose(mode); if (Engine.TopScene is FirstRunScene) run.Choose("Nah, I'm ready to play!"); run.Choose("Hard"); }, () =>
            {
                Assert.True(Play(() => Session.IsActive && Session.Player.IsActive, 5));
                Assert.Equal((2, power), (Session.Lives, Session.Player.Power));
                Session.Player.Power = 400;
                run.Hold(0.05f, Keys.LeftControl, Keys.LeftAlt);
                // When armed, the bomb takes 50 of the 400 power. In Pacifist the player neither
                // shoots nor bombs, and power stays 400.
                Assert.Equal((armed, armed, armed ? 350 : 400), (Session.Player.State == CharacterState.Shooting, Session.Player.Bomb.IsActive, Session.Player.Power));

                Play(() => Session.Player.X > 9.5f, 2, Keys.Right); // past the collection line, where items come to the player
                Hit();
                // One life gone: Arcade loses all its power, while Pacifist keeps its 400.
                Assert.Equal((1, armed ? 0 : 400), (Session.Lives, Session.Player.Power));

                Play(() => Session.Player.X > 9.5f, 2, Keys.Right);
                Assert.True(Play(() => met.Count > 0 && Session.CurrentBoss == null, 300)); // Archibald outlasted: every phase timed out
                Assert.Equal(phasePoints, ScoreManager.Pickups > 0);

                Hit();
                // At no lives left, the next hit must bring game over.
                Assert.Equal(0, Session.Lives);
                Hit();
                Assert.True(run.RunUntil(GameRun.IsTopActive<GameOverScene>, 5));
                run.Choose("Exit");
            });
        }

        [Fact]
        public void PracticeRunsOnlyTheChosenStageAndReturnsToTheMenu()
        {
            Options.Stage02Unlocked = Options.Stage04Unlocked = false;
            Options.Stage03Unlocked = true;
            Start(() => run.Choose("Practice"), () =>
            {
                Assert.Equal(new[] { true, false, true, false, true }, ((MenuScene)Engine.TopScene).MenuEntries.Select(e => e.IsEnabled));
                run.Choose("Stage 1");
                run.Choose("Normal");
                Assert.True(Play(() => stages.Count > 0 && Engine.TopScene is MainMenu, 600, Keys.LeftControl));
                // Stage01 only, with the one unlock set above: clearing a practice stage runs no
                // further stage.
                Assert.Equal(new[] { "Stage01 1" }, stages);
            });
        }

        [Theory]
        [InlineData(Stages.Stage2, "Jeanette Millicent Orbit")]
        [InlineData(Stages.Stage3, "Batt Samantha")]
        [InlineData(Stages.Stage4, "Greytail")]
        public void StageRunsItsScriptToItsEnd(Stages number, string bosses)
        {
            var practice = new GameStartDescription { Mode = GameMode.Practice, StartStage = number, StartLives = 3 };
            Start(() => LoadingScene.Load(PlayerIndex.One, true, new GameplayScene(practice)), () =>
            {
                Assert.True(Play(() => stages.Count > 0 && Engine.TopScene is MainMenu, 600, Keys.LeftControl));
                Assert.Equal("Stage0" + ((int)number + 1), stages.Single().Split(' ')[0]);
                // In the order first met; Millicent's orbit entity counts as "Orbit".
                Assert.Equal(bosses, string.Join(" ", met));
            });
        }

        // From the main menu, bought (as only a test may), through the start, to the job; then back to the menu and the trial.
        void Start(Action start, Action job)
        {
            Menu();
            try
            {
                Assert.Contains("Purchase", Entries());
                Guide.Purchased = true;
                run.Run(0.1f);
                Assert.Equal("Play Game,Arcade Mode,Pacifist Mode,Practice,Tutorial,Records,Options,Credits,Exit", string.Join(",", Entries()));
                Assert.All(((MenuScene)Engine.TopScene).MenuEntries, e => Assert.True(e.IsEnabled));
                start();
                job();
                Assert.True(run.RunUntil(GameRun.IsTopActive<MainMenu>, 10));
            }
            finally
            {
                // Runs even when the job fails, so the next test starts again from an unbought
                // menu.
                Guide.Purchased = false;
                Menu();
            }
        }

        // A fresh main menu (the one a purchase found stays without Purchase), through the splash screen at the first start.
        void Menu()
        {
            // The first time, the splash is left in place so ToMainMenu presses start through it.
            if (!(Engine.TopScene is SplashScene))
                LoadingScene.Load(PlayerIndex.One, true, new MainMenuBackgroundScene(), new LogoScene(), new MainMenu());
            Assert.True(run.ToMainMenu());
        }

        static IEnumerable<string> Entries() => ((MenuScene)Engine.TopScene).MenuEntries.Select(e => ((RadialMenuEntry)e).Text.DisplayText);

        // Plays on (keys held, dialogues skipped with Back) until the condition holds; notes each stage begun (with the stages
        // then unlocked for Practice) and the bosses met.
        bool Play(Func<bool> until, float seconds, params Keys[] held)
        {
            // Steps of 0.25 s. The condition is checked before each step, so one that already
            // holds costs no game time.
            for (float t = 0; t < seconds && !until(); t += 0.25f)
            {
                if (GameRun.IsTopActive<DialogueScene>())
                    run.Press(Keys.Back);
                else
                    run.Hold(0.25f, held);
                if (!Session.IsActive || GameRun.Stage == null)
                    continue;
                // Set on every step because the game itself also changes NoClip (bosses use it).
                Session.Player.NoClip = true;
                string name = GameRun.Stage.GetType().Name + " " + new[] { Options.Stage02Unlocked, Options.Stage03Unlocked, Options.Stage04Unlocked }.Count(u => u);
                if (stages.LastOrDefault() != name)
                    stages.Add(name);
                // ToList runs Except over met to the end before AddRange changes met; without it
                // the list would be modified while enumerated, and that throws.
                met.AddRange(Session.Scene.GetAll<Entity>(e => e is Boss || e is OrbitEntity<MillicentOrb>).Select(e => e is Boss ? e.GetType().Name : "Orbit").Distinct().Except(met).ToList());
            }
            return until();
        }

        // An enemy shot lands on the player (once any immunity from the last hit is over).
        void Hit()
        {
            // With a false condition, this plays the full 3 s.
            Play(() => false, 3);
            Session.Player.NoClip = false;
            BulletManager.Fire(shot, Session.Player);
            run.Run(0.05f);
            Session.Player.NoClip = true;
        }

        /// <summary>
        /// The text splits into one more part than it has clears: two clears give 3 parts, so 2.
        /// </summary>
        static int Clears(string records) => File.Exists(records) ? File.ReadAllText(records).Split("<Stage>Clear</Stage>").Length - 1 : 0;
    }
}
