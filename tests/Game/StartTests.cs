using System.Linq;
using IxteTia.Aeternum;
using Microsoft.Xna.Framework;
using Xunit;

namespace IxteTia.Tests.Game
{
    using Engine = IxteTia.Escapement.Engine;

    // The start (issue 9): from the splash, start picks the player, makes the save device and loads the save through it, then opens
    // the main menu. The game is shared: if an earlier test pressed start, this reads what that same start left.
    [Collection("Game")]
    public class StartTests
    {
        readonly GameRun run;
        public StartTests(GameRun run) { this.run = run; }

        [Fact]
        public void StartOpensTheMainMenuWithTheSaveLoaded()
        {
            // The game is shared, so this either presses start or finds the menu an earlier start
            // left; every check below must hold in both cases.
            Assert.True(run.ToMainMenu());
            var menu = (MainMenu)Engine.TopScene;
            Assert.Equal(PlayerIndex.One, menu.PlayerIndex);
            // Options and records below are loaded through this device, so it is checked ready
            // first.
            Assert.True(AeternumGame.SaveDevice.IsReady);
            Assert.True(Options.GoldenUnlocked); // from the fixture's options.xml
            Assert.Contains(ScoreManager.Records[(int)GameMode.Pacifist][3], r => r.Name == "Saved" && r.Score == 1); // its records.xml
            // Unpaid: Purchase is offered and the full-game modes are shown disabled.
            var entries = menu.MenuEntries.Cast<RadialMenuEntry>().ToDictionary(e => e.Text.DisplayText, e => e.IsEnabled);
            Assert.True(entries["Purchase"]);
            Assert.False(entries["Arcade Mode"] || entries["Pacifist Mode"] || entries["Practice"]);
        }
    }
}
