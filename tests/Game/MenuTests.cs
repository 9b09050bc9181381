/*
 * Drives the main menu with keys on the shared game fixture: options changed and reloaded, button
 * remapping, resetting game data, the records list, the exit confirmation and the purchase entry.
 * xUnit builds a new instance for each test, so the constructor waits for the main menu, saves the
 * options and copies options.xml before every test, and Dispose writes that copy back and reloads
 * it afterwards. Select, Open and Back wrap key presses and fail the test if the expected scene
 * does not take input within two seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using IxteTia.Aeternum;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace IxteTia.Tests.Game
{
    using Engine = IxteTia.Escapement.Engine;

    // The main menu's jobs (issue 14), played with keys from the main menu; options.xml and the options are put back after each.
    [Collection("Game")]
    public class MenuTests : IDisposable
    {
        readonly GameRun run;
        /// <summary>
        /// The options file path and its text as saved before the test, for Dispose to restore.
        /// </summary>
        readonly string optionsFile, savedOptions;

        public MenuTests(GameRun run)
        {
            this.run = run;
            Assert.True(run.ToMainMenu());
            // Saving first writes the in-memory options to the file, so the copy taken next
            // matches them.
            Options.Save();
            optionsFile = System.IO.Path.Combine(run.SaveFolder, "Aeternum", "options.xml");
            savedOptions = File.ReadAllText(optionsFile);
        }

        public void Dispose()
        {
            File.WriteAllText(optionsFile, savedOptions);
            // Reloading brings the in-memory options back in line with the restored file.
            Options.Load();
        }

        static MenuScene Menu => (MenuScene)Engine.TopScene;

        /// <summary>
        /// Each entry is cast to RadialMenuEntry; an entry of another kind would throw here.
        /// </summary>
        static string[] Entries => Menu.MenuEntries.Select(e => ((RadialMenuEntry)e).Text.DisplayText).ToArray();

        // Moves the top menu's selection to the entry starting with this text, with the arrow keys.
        void Select(string entry)
        {
            // If no entry starts with the text, target is -1 and the assert below fails.
            int target = Array.FindIndex(Entries, e => e.StartsWith(entry));
            // At most 12 presses, each moving one step toward the target index.
            for (int i = 0; i < 12 && Menu.SelectedEntry != target; i++)
                run.Press(Menu.SelectedEntry < target ? Keys.Down : Keys.Up);
            Assert.Equal(target, Menu.SelectedEntry);
        }

        // Picks the entry with Enter and waits for the scene it opens to take input.
        void Open<T>(string entry)
        {
            Select(entry);
            run.Press(Keys.Enter);
            Assert.True(run.RunUntil(GameRun.IsTopActive<T>, 2));
        }

        void Back<T>()
        {
            run.Press(Keys.Escape);
            Assert.True(run.RunUntil(GameRun.IsTopActive<T>, 2));
        }

        /// <summary>
        /// The four values the options screen changes, read and written together as one tuple, so a
        /// test can snapshot and restore them in a single assignment.
        /// </summary>
        static (float, float, float, bool) Settings
        {
            get => (AudioManager.SoundVolume, AudioManager.MusicVolume, Engine.Instance.Screen.BackbufferScale, Options.ShowDialogues);
            set => (AudioManager.SoundVolume, AudioManager.MusicVolume, Engine.Instance.Screen.BackbufferScale, Options.ShowDialogues) = value;
        }

        [Fact]
        public void OptionsChangedAndSavedAreRestoredByLoad()
        {
            var (sound, music, scale, dialogue) = Settings;
            Open<OptionsScene>("Options");
            Assert.DoesNotContain("Reset Game Data", Entries); // only with the pad triggers held
            // Left lowers sound, Down moves on, Left lowers music, Down, Left lowers the scale,
            // Down, then Right toggles dialogues; the next assert expects steps of 0.05 for each
            // volume and 0.01 for the scale.
            run.Press(Keys.Left, Keys.Down, Keys.Left, Keys.Down, Keys.Left, Keys.Down, Keys.Right);
            var changed = Settings;
            Assert.Equal((sound - 0.05f, music - 0.05f, scale - 0.01f, !dialogue), changed);
            Back<MainMenu>(); // saves

            // The in-memory values go back to the originals, so only Load can bring the changed
            // ones back.
            Settings = (sound, music, scale, dialogue);
            Options.Load();
            Assert.Equal(changed, Settings);
        }

        [Fact]
        public void ButtonConfigIsSavedAndReloaded()
        {
            Open<OptionsScene>("Options");
            Open<ButtonConfigScene>("Button Config");
            run.Press(Keys.Right, Keys.Down, Keys.Left); // Fire X -> Y, Shield B -> A
            Back<OptionsScene>();
            Back<MainMenu>(); // saves

            // The bindings are reset before loading, so the asserted buttons can only come from
            // the saved file.
            InputManager.InputSet.Reset();
            Options.Load();
            // Focus is expected to stay on RightTrigger, since only the two fire bindings were
            // edited.
            Assert.Equal(new[] { Buttons.Y, Buttons.A, Buttons.RightTrigger }, new[] { "Fire1", "Fire2", "Focus" }.Select(a => InputManager.InputSet[a].Buttons[0]));
        }

        [Fact]
        public void ResetGameDataRestoresTheDefaults()
        {
            // Every value is moved off its default first, so the reset has something to undo.
            Settings = (0.1f, 0.1f, 0.6f, false);
            (Options.IsFirstRun, Options.Stage02Unlocked) = (false, true);

            // Options picked with both pad triggers held (set in this frame's pad state, as a pad would).
            Select("Options");
            // The triggers are written straight into the current pad state, as a pad would report
            // them, not sent as key presses.
            InputManager.CurrentGamePadStates[0] = new GamePadState(new GamePadThumbSticks(), new GamePadTriggers(1f, 1f),
                new GamePadButtons(Buttons.LeftTrigger | Buttons.RightTrigger), new GamePadDPad());
            // The entry is picked by calling OnSelectEntry directly, in the same frame as the pad
            // state set above, with no game step in between.
            Menu.MenuEntries[Menu.SelectedEntry].OnSelectEntry();
            Assert.True(run.RunUntil(GameRun.IsTopActive<OptionsScene>, 2));
            Select("Reset Game Data");
            run.Press(Keys.Enter);
            // Once used, the reset entry is gone from the options menu.
            Assert.DoesNotContain("Reset Game Data", Entries);

            Assert.Equal((AudioManager.DefaultSoundVolume, AudioManager.DefaultMusicVolume, 0.94f, true), Settings);
            Assert.Equal((true, false), (Options.IsFirstRun, Options.Stage02Unlocked));
            Back<MainMenu>();
        }

        [Fact]
        public void RecordsAreListedBestFirst()
        {
            // The three inserts below go into the Normal mode, Lunatic difficulty table while the
            // gameplay scene is present.
            ScoreManager.InitializeMode(GameMode.Normal);
            var game = Engine.AddScene(new GameplayScene(new GameStartDescription { Mode = GameMode.Normal, Difficulty = GameDifficulty.Lunatic }), PlayerIndex.One);
            foreach (var score in new[] { 2000, 3000, 1000 })
            {
                ScoreManager.Score = score;
                // The stage name comes from the score: 2000 gives Stage 2, 3000 Stage 3, 1000
                // Stage 1.
                ScoreManager.InsertRecord(PlayerIndex.One, "Ellica", GameMode.Normal, GameDifficulty.Lunatic, "Stage " + score / 1000);
            }
            Engine.RemoveScene(game);
            ScoreManager.InitializeMode(GameMode.Normal);
            ScoreManager.Load(); // records.xml, written by each insert

            Open<RecordsScene>("Records");
            run.Press(Keys.Left); // Normal -> Lunatic
            // Each Record's texts form a row; rows are sorted by the place number in column 0, so
            // the scene's own order does not matter.
            var rows = Engine.TopScene.GetAll<IxteTia.Aeternum.Record>().Select(r => r.GetAll<Text>().Select(t => t.DisplayText).ToArray())
                .OrderBy(r => int.Parse(r[0])).ToArray(); // place, name, score, stage, continues
            // The best score, 3,000, comes first, and the fourth row, below the three inserts,
            // shows a score of 0.
            Assert.Equal(new[] { "3,000", "2,000", "1,000", "0" }, rows.Take(4).Select(r => r[2]));
            // The name shown is the signed-in gamer's tag, not the name passed to InsertRecord,
            // and the stage is the one from the 3000 insert.
            Assert.Equal(new[] { Gamer.SignedInGamers[PlayerIndex.One].Gamertag, "Stage 3" }, new[] { rows[0][1], rows[0][3] });
            Back<MainMenu>();
            // Reinitialised and saved once more at the end, so records.xml is written again after
            // the inserts.
            ScoreManager.InitializeMode(GameMode.Normal);
            ScoreManager.Save();
        }

        /// <summary>
        /// The private flag that Game.Exit sets, read and cleared through reflection.
        /// </summary>
        static readonly FieldInfo shouldExit = typeof(Microsoft.Xna.Framework.Game).GetField("_shouldExit", BindingFlags.NonPublic | BindingFlags.Instance);

        [Theory]
        [InlineData("Yes", true)]
        [InlineData("No", false)]
        public void ExitConfirmEndsTheGameOnYesOnly(string answer, bool exits)
        {
            Open<ExitConfirmScene>("Exit");
            Select(answer);
            run.Press(Keys.Enter);
            // Game.Exit asks the run loop to stop; the fixture steps the game itself, so the request is seen and withdrawn here.
            Assert.Equal(exits, (bool)shouldExit.GetValue(run.Game));
            if (exits)
            {
                shouldExit.SetValue(run.Game, false);
                // With the flag cleared, the confirm scene is closed by hand so the main menu
                // comes back on top.
                Engine.TopScene.ExitScene();
            }
            Assert.True(run.RunUntil(GameRun.IsTopActive<MainMenu>, 2));
        }

        [Fact]
        public void PurchaseLeavesTheTrialInForce()
        {
            Select("Purchase");
            run.Press(Keys.Enter);
            // Steps 1.5 seconds of game time before checking that trial mode is still on.
            run.Run(1.5f);
            Assert.True(AeternumGame.IsTrialMode);
            Assert.Contains("Purchase", Entries);
            // While the trial is in force, Arcade Mode stays disabled.
            Assert.False(Menu.MenuEntries[Array.IndexOf(Entries, "Arcade Mode")].IsEnabled);
        }
    }
}
