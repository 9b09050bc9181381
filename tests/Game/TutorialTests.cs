using System;
using IxteTia.Aeternum;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace IxteTia.Tests.Game
{
    using Engine = IxteTia.Escapement.Engine;

    // The tutorial from the main menu: each step waits for the player's action, then its dialogue; Back at the end leaves for the menu.
    [Collection("Game")]
    public class TutorialTests : IDisposable
    {
        readonly GameRun run;

        public TutorialTests(GameRun run) => this.run = run;

        /// <summary>
        /// Turns dialogues back on and saves the setting so later tests in the shared game are
        /// unaffected.
        /// </summary>
        public void Dispose()
        {
            Options.ShowDialogues = true;
            Options.Save();
        }

        // Plays on (holding the keys) until the next dialogue, then reads it through with Space; whether one came.
        bool Dialogue(float maxSeconds, Func<Keys[]> held, float step = 0.5f)
        {
            // Each hold also advances one frame (1/60 s), which is counted here. held() is called
            // anew each step so callers can alternate keys.
            for (float t = 0; t < maxSeconds && !GameRun.IsTopActive<DialogueScene>(); t += step + 1 / 60f)
                run.Hold(step, held());
            // A dialogue that began in the last hold may not be the active top yet, so this allows
            // up to a second.
            if (!run.RunUntil(() => GameRun.IsTopActive<DialogueScene>(), 1)) // it comes in
                return false;
            while (Engine.TopScene is DialogueScene)
                run.Press(Keys.Space);
            return true;
        }

        [Fact]
        public void StepsCompleteInTurnOnThePlayersActionsThenBackSavesTheFirstRunAsDone()
        {
            Assert.True(run.ToMainMenu());
            // This is saved as true, so finding it false at the end shows that finishing wrote it.
            Options.IsFirstRun = true;
            Options.Save();
            Options.ShowDialogues = false; // the tutorial shows its dialogues regardless
            run.Choose("Tutorial");
            Assert.True(Dialogue(20, () => new Keys[0]));
            Assert.Equal(GameMode.Tutorial, Session.Mode);

            Assert.False(Dialogue(4, () => new Keys[0])); // fire: waits for it
            Assert.True(Dialogue(3, () => new[] { Keys.LeftControl }, 3f)); // held on

            run.Hold(1.8f, Keys.Right); // drops: past the point of collection every drop comes to the player
            int sweep = 0;
            // Fires while sweeping: Up for two steps, then Down for two.
            Assert.True(Dialogue(60, () => new[] { Keys.LeftControl, sweep++ % 4 < 2 ? Keys.Up : Keys.Down }));
            Assert.True(ScoreManager.Pickups > 10);
            Assert.Equal(Player.PowerMax, Session.Player.Power);

            Assert.False(Dialogue(4, () => new[] { Keys.Left })); // focus
            Assert.True(Dialogue(3, () => new[] { Keys.LeftShift }, 3f));

            // graze: standing still on the aimed shots is a hit, which only costs the graze so far; drifting slowly past them grazes
            Assert.True(run.RunUntil(() => Session.Player.State == CharacterState.Spawning, 10));
            Assert.Equal(0, Session.Graze);
            run.Run(3f);
            int drift = 0;
            // Down is added every tenth 0.1 s step, a slow drift past the shots.
            Assert.True(Dialogue(60, () => drift++ % 10 == 0 ? new[] { Keys.LeftShift, Keys.Down } : new[] { Keys.LeftShift }, 0.1f));
            Assert.True(Session.Graze >= 20);

            Assert.False(Dialogue(4, () => new Keys[0])); // shield
            run.Press(Keys.LeftAlt);
            Assert.True(Session.Player.Bomb.IsActive);
            Assert.True(Dialogue(6, () => new Keys[0]));
            Assert.True(Dialogue(4, () => new Keys[0]));
            Assert.False(run.RunUntil(() => GameRun.IsTopActive<MainMenu>(), 5)); // waits for Back
            run.Press(Keys.Back);

            // Twenty seconds allows for the exit back to the menu.
            Assert.True(run.RunUntil(() => GameRun.IsTopActive<MainMenu>(), 20));
            Assert.False(Session.IsActive);
            Assert.Contains("<IsFirstRun>false</IsFirstRun>", System.IO.File.ReadAllText(System.IO.Path.Combine(run.SaveFolder, "Aeternum", "options.xml")));
        }
    }
}
