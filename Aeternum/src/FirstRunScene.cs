/*
 * Shows a first-run prompt as a radial menu, offering either the tutorial or going straight on to
 * play. The constructor builds the backdrop, message and two entries. Begin puts them on the main
 * layer and attaches their handlers. Draw fades the backdrop with the transition. End clears and
 * saves the first-run flag however the scene is left.
 */
using System;
using Microsoft.Xna.Framework;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;

namespace IxteTia.Aeternum
{
    class FirstRunScene : RadialMenu
    {
        const string message = "It looks like this is your first time with Aeternum.\nWe suggest playing the tutorial before\nattempting to play the game.";

        Sprite background;
        Text messageText;

        RadialMenuEntry yesEntry;
        RadialMenuEntry noEntry;

        public FirstRunScene()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5f);
            TransitionOffTime = TimeSpan.FromSeconds(0.5f);
            CirclePosition = new Vector2(0, 1);
            CircleRadius = new Vector2(0, 2.5f);
            EntryRotationFactor = 0.0f;
            ShowTooltip = false;
            ButtonCancel = false;

            // A 1x1 white box scaled to 640x360 at depth -100 serves as a dimming backdrop; it
            // starts transparent because Draw sets its colour every frame.
            background = new Sprite(Screen.WhiteBox, new Vector2(1, 1))
            {
                Depth = -100,
                Scale = new Vector2(640, 360),
                Color = Color.Transparent,
            };
            messageText = new Text(Fonts.MenuFont, message)
            {
                Position = Global.PixelsToMeters(0, -250),
                HorizontalAlign = HorizontalAlign.Center,
            };

            yesEntry = new RadialMenuEntry(this, "Take me to the tutorial!", "Do tutorial");
            noEntry = new RadialMenuEntry(this, "Nah, I'm ready to play!", "Play game");
        }

        public override void Begin()
        {
            base.Begin();
            MainLayer.Add(background);
            MainLayer.Add(messageText);

            AddEntry(yesEntry, YesEntrySelected);
            AddEntry(noEntry, NoEntrySelected);
        }

        public override void End()
        {
            // The flag is cleared whichever entry was picked, and the options are saved only when
            // the flag actually changes.
            if (Options.IsFirstRun)
            {
                Options.IsFirstRun = false;
                Options.Save();
            }
            base.End();
        }

        void YesEntrySelected(object sender, EventArgs e)
        {
            var description = new GameStartDescription
            {
                Mode = GameMode.Tutorial
            };
            // Builds a fresh GameplayScene in Tutorial mode and hands it to LoadingScene for the
            // current player.
            LoadingScene.Load(PlayerIndex.Value, true, new GameplayScene(description));
        }

        void NoEntrySelected(object sender, EventArgs e)
        {
            ExitScene();
        }

        public override void Draw()
        {
            // Backdrop alpha follows the transition, for example: TransitionPosition 0 gives black
            // at 0.5, 0.5 gives 0.25, and 1 gives fully transparent.
            background.Color = Color.Black * 0.5f * (1 - TransitionPosition);
            base.Draw();
        }
    }
}
