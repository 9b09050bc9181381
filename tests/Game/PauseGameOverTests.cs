/*
 * Drives the shared running game through the injected GameRun to check pausing and quitting, game
 * over with Retry or Exit, and the records screen opened from game over. ToMenu brings the game
 * back to the main menu from a splash screen or any other scene. Start then loads a GameplayScene
 * built from a GameStartDescription. Play advances simulated time and presses Back on any dialogue
 * until a condition holds. Score, records and session state are static and shared, so each test
 * ends at the main menu for the next one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxteTia.Aeternum;
using IxteTia.Escapement;
using IxteTia.Escapement.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace IxteTia.Tests.Game
{
    using Engine = IxteTia.Escapement.Engine;
    using Record = IxteTia.Aeternum.Record;

    // Pause and quit, game over (retry, exit) and the records opened from game over, on the shared game.
    [Collection("Game")]
    public class PauseGameOverTests
    {
        /// <summary>
        /// The collection fixture shared by every test class in the "Game" collection, so the game
        /// keeps running across tests.
        /// </summary>
        readonly GameRun run;

        public PauseGameOverTests(GameRun run) => this.run = run;

        bool ToMenu()
        {
            // A splash screen is only left by pressing Enter once it is active; any scene other
            // than the menu or a load in progress is replaced by loading the menu scenes.
            if (Engine.TopScene is SplashScene && run.RunUntil(() => GameRun.IsTopActive<SplashScene>(), 5)) run.Press(Keys.Enter);
            else if (!(Engine.TopScene is MainMenu || Engine.TopScene is LoadingScene))
                LoadingScene.Load(PlayerIndex.One, true, new MainMenuBackgroundScene(), new LogoScene(), new MainMenu());
            // True only if the menu becomes the active top scene within 20 seconds.
            return run.RunUntil(() => GameRun.IsTopActive<MainMenu>(), 20);
        }

        // Starts a run from the menu as the difficulty menu does.
        void Start(GameMode mode, GameDifficulty difficulty, int lives)
        {
            Assert.True(ToMenu());
            LoadingScene.Load(PlayerIndex.One, true, new GameplayScene(new GameStartDescription { Mode = mode, Difficulty = difficulty, StartLives = lives }));
            // The scene being on top is not enough; the session must also be active before the
            // test drives gameplay.
            Assert.True(Play(() => GameRun.IsTopActive<GameplayScene>() && Session.IsActive, 20));
        }

        // Plays on (skipping dialogue as a player would) until the condition holds.
        bool Play(System.Func<bool> until, float maxSeconds)
        {
            // Each pass counts as 1/60 s whether it runs a frame or presses Back, so a limit of
            // 120 allows up to 7200 passes.
            for (float t = 0; t < maxSeconds && !until(); t += 1 / 60f)
                if (GameRun.IsTopActive<DialogueScene>()) run.Press(Keys.Back); else run.Run(1 / 60f);
            // Checked again after the loop so the result reflects the state the loop stopped on.
            return until();
        }

        [Fact]
        public void QuitFromPauseInsertsOneRecordAndReturnsToTheMenu()
        {
            Start(GameMode.Normal, GameDifficulty.Normal, 3);
            // A distinctive score makes the inserted record easy to find among the saved ones.
            ScoreManager.Score = 900000001;
            run.Press(Keys.Escape);
            Assert.True(run.RunUntil(() => GameRun.IsTopActive<PauseScene>(), 2));
            // Read once the pause menu is open, since play may have changed it; the record must
            // carry this value.
            long score = ScoreManager.Score;
            run.Hold(1.5f, Keys.Down); // the last entry: Quit
            run.Press(Keys.Enter);
            Assert.True(run.RunUntil(() => GameRun.IsTopActive<QuitConfirmScene>(), 2));
            // Choosing No first shows that declining returns to the pause menu without leaving the
            // run.
            run.Press(Keys.Down, Keys.Enter); // No: back to the pause menu
            Assert.True(run.RunUntil(() => GameRun.IsTopActive<PauseScene>(), 2));
            // The pause selection is still on Quit, so Enter opens the confirmation again.
            run.Press(Keys.Enter);
            Assert.True(run.RunUntil(() => GameRun.IsTopActive<QuitConfirmScene>(), 2));
            run.Press(Keys.Enter); // Yes

            Assert.True(run.RunUntil(() => GameRun.IsTopActive<MainMenu>(), 20));
            Assert.False(Session.IsActive);
            // Assert.Single with a predicate requires exactly one matching record, so a quit must
            // not insert the run twice.
            Assert.Single(ScoreManager.Records[(int)GameMode.Normal][(int)GameDifficulty.Normal], r => r.Score == score);
        }

        [Fact]
        public void GameOverThenRetryRestartsTheStageWithContinuesCountedAndLivesReset()
        {
            Start(GameMode.Normal, GameDifficulty.Normal, 2);
            Session.Lives = 0; // no Panics left and no power: the first hit ends the run
            Assert.True(Play(() => GameRun.IsTopActive<GameOverScene>(), 120));
            // Kept so the wait below can detect a new stage object replacing it.
            var stage = GameRun.Stage;

            run.Press(Keys.Enter); // Retry Stage
            Assert.True(Play(() => GameRun.IsTopActive<GameplayScene>() && GameRun.Stage != stage, 5));
            Assert.IsType<Stage01>(GameRun.Stage);
            Assert.Equal(1, Session.Continues);
            // Lives return to the StartLives of 2 that Start passed, not to the 0 set above.
            Assert.Equal(2, Session.Lives);
            Assert.Equal(0, ScoreManager.Score);
            Assert.True(ToMenu());
        }

        [Fact]
        public void GameOverThenExitReachesTheMenu()
        {
            Start(GameMode.Normal, GameDifficulty.Hard, 0);
            Assert.True(Play(() => GameRun.IsTopActive<GameOverScene>(), 120));

            run.Press(Keys.Down, Keys.Enter); // Exit
            Assert.True(run.RunUntil(() => GameRun.IsTopActive<MainMenu>(), 20));
            Assert.False(Session.IsActive);
        }

        [Theory]
        [InlineData(GameMode.Normal, GameDifficulty.Demonic)]
        [InlineData(GameMode.Arcade, GameDifficulty.Lunatic)]
        [InlineData(GameMode.Pacifist, GameDifficulty.Normal)]
        public void RecordsOpenedFromGameOverMarkTheRunsRow(GameMode mode, GameDifficulty difficulty)
        {
            Start(mode, difficulty, 0);
            // The chained assignment sets the score and keeps a copy as the lower bound for the
            // check below.
            long score = ScoreManager.Score = 800000001;
            Assert.True(Play(() => GameRun.IsTopActive<GameOverScene>(), 120));
            Assert.Single(Engine.Scenes.OfType<GameOverScene>());

            // Sets the pad state directly and calls HandleInput once, so pad X reaches the
            // game-over scene without a keyboard press.
            InputManager.CurrentGamePadStates[0] = new GamePadState(default, default, new GamePadButtons(Buttons.X), default);
            Engine.TopScene.HandleInput(); // pad X
            Assert.True(run.RunUntil(() => GameRun.IsTopActive<RecordsScene>(), 2));
            // Reflection reads the private rows that RecordsScene and Record keep for display.
            var rows = (List<Record>)typeof(RecordsScene).GetField("records", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Engine.TopScene);
            var nameText = typeof(Record).GetField("name", BindingFlags.NonPublic | BindingFlags.Instance);
            // The current run's row is marked by an orange name; only the first ten rows are
            // checked.
            var marked = Enumerable.Range(0, 10).Where(i => ((Escapement.Components.Text)nameText.GetValue(rows[i])).Color == Color.Orange).ToList();

            int row = Assert.Single(marked);
            // The stored score may exceed the one set earlier by what scored after it, so the
            // range runs from it to the current score.
            Assert.InRange(ScoreManager.Records[(int)mode][(int)difficulty][row].Score, score, ScoreManager.Score); // plus what grazes brought
            Assert.True(ToMenu());
        }
    }
}
