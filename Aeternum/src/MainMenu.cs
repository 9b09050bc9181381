/*
 * Drives the title radial menu. The constructor builds the entries and disables the full-game
 * modes in trial, and Begin adds them in display order, shows the signed-in gamertag and enables
 * Purchase from the player's privileges. Begin subscribes to the static sign-in and sign-out
 * events, and End removes those subscriptions. The selection handlers push the next scene or start
 * loading the tutorial. Update drives a menu low-pass audio value while the scene transitions on,
 * and it polls for the trial ending so it can unlock modes and drop the Purchase entry.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;
using IxteTia.Escapement.Input;
using IxteTia.Escapement.Audio;
using System;

namespace IxteTia.Aeternum
{
    class MainMenu : RadialMenu
    {
        // Global menu entries
        RadialMenuEntry playEntry;
        RadialMenuEntry arcadeEntry;
        RadialMenuEntry pacifistEntry;
        RadialMenuEntry purchaseEntry;
        RadialMenuEntry practiceEntry;
        RadialMenuEntry tutorialEntry;
        RadialMenuEntry recordsEntry;
        RadialMenuEntry optionsEntry;
        RadialMenuEntry creditsEntry;
        RadialMenuEntry exitEntry;
        /// <summary>
        /// Created here but not wired in Begin.
        /// </summary>
        RadialMenuEntry testEntry;

        /// <summary>
        /// Set once the scene first becomes Active, after which Update stops writing MenuLowPass.
        /// </summary>
        bool loaded;

        /// <summary>
        /// Captured at construction and cleared by Update once the full game is detected, so the
        /// unlock in Update runs only once.
        /// </summary>
        bool isTrial = true;

        Text gamerTag;

        public MainMenu()
        {
            ShowTooltip = true;
            ButtonCancel = false;

            // Check trial status
            isTrial = AeternumGame.IsTrialMode;

            // Starts empty, and Begin or the sign-in handler fills it.
            gamerTag = new Text(Fonts.MenuFont, "")
            {
                Position = Global.PixelsToMeters(-590, 310),
                Scale = new Vector2(0.5f),
                Color = Color.AliceBlue,
                HorizontalAlign = HorizontalAlign.Left,
                VerticalAlign = VerticalAlign.Baseline
            };

            CirclePosition = new Vector2(-1f, 1.5f);
            CircleRadius = new Vector2(4f, 1.5f);

            // Create our menu entries
            playEntry = new RadialMenuEntry(this, "Play Game", "Start a new game.");

            // Starts disabled until Begin or the sign-in handler checks purchase privileges.
            purchaseEntry = new RadialMenuEntry(this, "Purchase", "Buy the full game", false);

            // These modes are disabled while in trial, and Update re-enables them if the trial
            // ends.
            arcadeEntry = new RadialMenuEntry(this, "Arcade Mode", "Start with 3 lives, no panic shields.", !isTrial);
            pacifistEntry = new RadialMenuEntry(this, "Pacifist Mode", "Can you survive without shooting?", !isTrial);
            practiceEntry = new RadialMenuEntry(this, "Practice", "Pick a stage and work on your skills.", !isTrial);
            tutorialEntry = new RadialMenuEntry(this, "Tutorial", "Learn how to play.");

            recordsEntry = new RadialMenuEntry(this, "Records", "View your high scores.");
            optionsEntry = new RadialMenuEntry(this, "Options", "Set game controls and options.");
            creditsEntry = new RadialMenuEntry(this, "Credits", "See who brought you this game.");
            exitEntry = new RadialMenuEntry(this, "Exit", "Exit the game.");

            testEntry = new RadialMenuEntry(this, "Test", "TESTING");
        }

        public override void Begin()
        {
            base.Begin();

            // Wire up event handlers
            AddEntry(playEntry, PlayEntrySelected);

            // Add the 'purchase' entry if we're in trial mode
            if (isTrial)
                AddEntry(purchaseEntry, PurchaseEntrySelected);

            AddEntry(arcadeEntry, ArcadeEntrySelected);
            AddEntry(pacifistEntry, PacifistEntrySelected);
            AddEntry(practiceEntry, PracticeEntrySelected);

            AddEntry(tutorialEntry, TutorialEntrySelected);

            AddEntry(recordsEntry, RecordsEntrySelected);
            AddEntry(optionsEntry, OptionsEntrySelected);
            AddEntry(creditsEntry, CreditsEntrySelected);
            AddEntry(exitEntry, OnCancel);

            // The events are static, so they keep a reference to this scene until End
            // unsubscribes.
            SignedInGamer.SignedIn += SignedInGamer_SignedIn;
            SignedInGamer.SignedOut += SignedInGamer_SignedOut;

            // Show the current gamer tag on the menu
            var gamer = Gamer.SignedInGamers[PlayerIndex.Value];
            // Null when no gamer is signed in at this player index, and the tag then stays empty.
            if (gamer != null)
                gamerTag.SetText(gamer.Gamertag);

            MainLayer.Add(gamerTag);

            // Determine if the gamer can purchase content
            if (isTrial)
            {
                // Any exception is swallowed, so Purchase stays disabled.
                try
                {
                    if (gamer != null)
                       purchaseEntry.IsEnabled = Gamer.SignedInGamers[PlayerIndex.Value].Privileges.AllowPurchaseContent;
                }
                catch (Exception)
                {
                }
            }
        }

        public override void End()
        {
            // Undoes the subscriptions made in Begin.
            SignedInGamer.SignedIn -= SignedInGamer_SignedIn;
            SignedInGamer.SignedOut -= SignedInGamer_SignedOut;

            base.End();
        }

        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            if (e == null)
                return;

            // Sign-in events fire for every controller, so only this menu's player is acted on.
            if (e.Gamer.PlayerIndex == PlayerIndex.Value)
            {
                // The current player signed in, update text
                gamerTag.SetText(e.Gamer.Gamertag);

                purchaseEntry.IsEnabled = e.Gamer.Privileges.AllowPurchaseContent;
            }
        }

        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            if (e == null)
                return;

            if (e.Gamer.PlayerIndex == PlayerIndex.Value)
            {
                // The current player signed out, clear text
                gamerTag.ClearText();

                // A signed-out player cannot buy, so Purchase is disabled.
                purchaseEntry.IsEnabled = false;
            }
        }

        void TestEntrySelected(object sender, EventArgs e)
        {
            var description = new GameStartDescription
            {
                Mode = GameMode.Practice,
                StartStage = Stages.StageTest
            };

            Engine.AddScene(new DifficultyMenu(description), PlayerIndex);
        }

        void PlayEntrySelected(object sender, EventArgs e)
        {
            var description = new GameStartDescription
            {
                Mode = GameMode.Normal
            };

            // The first-run scene is added after the difficulty menu, so the new player gets both.
            Engine.AddScene(new DifficultyMenu(description), PlayerIndex);

            if (Options.IsFirstRun)
                Engine.AddScene(new FirstRunScene(), PlayerIndex);
        }

        void ArcadeEntrySelected(object sender, EventArgs e)
        {
            var description = new GameStartDescription
            {
                Mode = GameMode.Arcade
            };

            // Arcade uses its own difficulty menu, and the first-run scene follows it in the same
            // way.
            Engine.AddScene(new ArcadeDifficultyMenu(description), PlayerIndex);

            if (Options.IsFirstRun)
                Engine.AddScene(new FirstRunScene(), PlayerIndex);
        }

        void PacifistEntrySelected(object sender, EventArgs e)
        {
            var description = new GameStartDescription
            {
                Mode = GameMode.Pacifist
            };

            Engine.AddScene(new DifficultyMenu(description), PlayerIndex);

            if (Options.IsFirstRun)
                Engine.AddScene(new FirstRunScene(), PlayerIndex);
        }

        void TutorialEntrySelected(object sender, EventArgs e)
        {
            var description = new GameStartDescription
            {
                Mode = GameMode.Tutorial
            };

            // The tutorial skips difficulty selection and goes straight to loading gameplay.
            LoadingScene.Load(PlayerIndex, true, new GameplayScene(description));
        }

        void PurchaseEntrySelected(object sender, EventArgs e)
        {
            try
            {
                // Failures to open the marketplace are ignored and leave the menu as it was.
                Guide.ShowMarketplace(PlayerIndex.Value);
            }
            catch (Exception)
            {
            }
        }

        void PracticeEntrySelected(object sender, EventArgs e)
        {
            var description = new GameStartDescription
            {
                Mode = GameMode.Practice,
            };

            // Practice leaves StartStage unset, and the stage select menu gets the mode through
            // the description.
            Engine.AddScene(new StageSelectMenu(description), PlayerIndex);
        }

        void RecordsEntrySelected(object sender, EventArgs e)
        {
            Engine.AddScene(new RecordsScene(), PlayerIndex);
        }

        void OptionsEntrySelected(object sender, EventArgs e)
        {
            Engine.AddScene(new OptionsScene(), PlayerIndex);
        }

        void CreditsEntrySelected(object sender, EventArgs e)
        {
            Engine.AddScene(new CreditsScene(), PlayerIndex);
        }

        /// <summary>
        /// On the main menu, cancel asks for confirmation instead of closing, and the Exit entry
        /// also routes here.
        /// </summary>
        protected override void OnCancel()
        {
            // Pop a confirm-exit prompt
            Engine.AddScene(new ExitConfirmScene(), PlayerIndex);
        }

        public override void Update(GameTime gameTime, bool otherSceneHasFocus, bool coveredByOtherScene)
        {
            base.Update(gameTime, otherSceneHasFocus, coveredByOtherScene);

            // do music stuff until loaded
            if (!loaded)
            {
                if (SceneState == SceneState.TransitionOn)
                {
                    // TransitionPosition goes from 1 to 0 during transition-on, so the value
                    // rises: at 0.25 it is 0.75.
                    AudioManager.SetVal("MenuLowPass", 1f - TransitionPosition);
                }
                else if (SceneState == SceneState.Active)
                {
                    loaded = true;
                    // The value is pinned to exactly 1 so it does not stop short of the end of the
                    // transition.
                    AudioManager.SetVal("MenuLowPass", 1f);
                }
            }

            // If in trial mode and the full game has been purchased, enable those modes, destroy the trial purchase entry
            if (isTrial)
            {
                // Polled every frame, so a purchase made from the marketplace unlocks the modes
                // without leaving the menu.
                if (!AeternumGame.IsTrialMode)
                {
                    arcadeEntry.IsEnabled = true;
                    practiceEntry.IsEnabled = true;
                    pacifistEntry.IsEnabled = true;

                    // The label is removed and the entry is taken out of MenuEntries, so it can no
                    // longer be shown or selected.
                    purchaseEntry.Text.RemoveSelf();
                    MenuEntries.Remove(purchaseEntry);

                    isTrial = false;
                }
            }
        }
    }
}
