/*
 * Confirmation prompt for leaving a game in progress. It uses the same dimmed box, fading message
 * and vertical Yes/No layout as the application exit prompt. Yes, however, stops the music and
 * submits the current score to the record table for the session's character, mode, difficulty and
 * stage. It then loads the main menu background, logo and main menu scenes, while No and cancel
 * just close the prompt.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Input;

namespace IxteTia.Aeternum
{
    class QuitConfirmScene : RadialMenu
    {
        #region Fields

        private const string message = "Are you sure?";

        private Sprite background;
        private Text messageText;
        private RadialMenuEntry yesEntry;
        private RadialMenuEntry noEntry;

        #endregion

        #region Constructor

        public QuitConfirmScene()
        {
            TransitionOnTime = TimeSpan.FromSeconds(0.5);
            TransitionOffTime = TimeSpan.FromSeconds(0.5);
            CirclePosition = new Vector2(0, 1.5f);
            // A zero horizontal radius lines up the two entries vertically.
            CircleRadius = new Vector2(0, 2.5f);
            EntryRotationFactor = 0;
            ShowTooltip = false;
            ButtonCancel = true;

            // A screen-covering 1x1 white box scaled to 640 by 360; Draw tints it black at up to
            // 50% alpha.
            background = new Sprite(Screen.WhiteBox, new Vector2(1, 1)) { Depth = -100, Scale = new Vector2(640, 360), Color = Color.Transparent };
            messageText = new Text(Fonts.MenuFont, message)
            {
                Position = Global.PixelsToMeters(0, -10),
                Color = Color.Transparent,
                HorizontalAlign = HorizontalAlign.Center
            };
            yesEntry = new RadialMenuEntry(this, "Yes", "Confirm exit");
            noEntry = new RadialMenuEntry(this, "No", "Cancel exit");
        }

        #endregion


        #region Methods

        public override void Begin()
        {
            base.Begin();

            MainLayer.Add(background);
            MainLayer.Add(messageText);

            AddEntry(yesEntry, YesEntrySelected);
            AddEntry(noEntry, OnCancel);
        }

        private void YesEntrySelected(object sender, EventArgs e)
        {
            AudioManager.StopMusic();
            // InsertRecord ranks ScoreManager's current score under the player's signed-in
            // gamertag. Its returned rank is ignored, so a score outside the top ten or a player
            // who is not signed in leaves the table unchanged.
            ScoreManager.InsertRecord(PlayerIndex.Value, Session.CharacterName, Session.Mode, Session.Difficulty, Session.StageString);
            // Passing several scenes loads the full main-menu stack in one step.
            LoadingScene.Load(PlayerIndex.Value, true, new MainMenuBackgroundScene(), new LogoScene(), new MainMenu());
        }

        protected override void OnCancel()
        {
            // Cancelling only closes the prompt; no score is recorded.
            ExitScene();
        }

        public override void Draw()
        {
            background.Color = Color.Black * 0.5f * (1 - TransitionPosition);
            // Message alpha follows BackInOut of the inverse transition, reaching full white once
            // the transition is done.
            messageText.Color = Color.White * Easing.Transform(Ease.BackInOut, (1 - TransitionPosition));

            base.Draw();
        }

        #endregion
    }
}
