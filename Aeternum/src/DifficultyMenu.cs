/*
 * Radial menu that picks a game difficulty and starts a game with it. Entries are built in the
 * constructor and wired to handlers in Begin. Each handler passes its difficulty and starting
 * Panic count to CreateGame. CreateGame first makes sure the player's controller has a signed-in
 * gamer, then writes both values into the shared GameStartDescription and hands a new
 * GameplayScene to LoadingScene.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class DifficultyMenu : RadialMenu
    {
        #region Fields

        GameStartDescription gameStartDescription;

        RadialMenuEntry normalEntry;
        RadialMenuEntry hardEntry;
        RadialMenuEntry demonicEntry;
        RadialMenuEntry lunaticEntry;
        RadialMenuEntry goldenEntry;
        RadialMenuEntry backEntry;

        #endregion

        #region Constructor

        public DifficultyMenu(GameStartDescription gameStartDescription)
        {
            ShowTooltip = true;
            // The menu sits on an ellipse centered at (-1, 1.5), with radii of 4 across and 1.5
            // down.
            CirclePosition = new Vector2(-1, 1.5f);
            CircleRadius = new Vector2(4, 1.5f);
            this.gameStartDescription = gameStartDescription;

            normalEntry = new RadialMenuEntry(this, "Normal", "A leisurely stroll. Start with 3 Panics.");
            hardEntry = new RadialMenuEntry(this, "Hard", "Tough, but fair. Start with 2 Panics.");
            demonicEntry = new RadialMenuEntry(this, "Demonic", "Not to be trifled with. Start with 1 Panic.");
            lunaticEntry = new RadialMenuEntry(this, "Lunatic", "For the truly mad. No starting Panics.");
            goldenEntry = new RadialMenuEntry(this, "Golden", "What are you doing here?");
            backEntry = new RadialMenuEntry(this, "Back", "Return to main menu");
        }

        #endregion

        #region Methods

        public override void Begin()
        {
            base.Begin();

            // Entries are attached after base.Begin; their order here is the order they appear
            // around the menu.
            AddEntry(normalEntry, Normal);
            AddEntry(hardEntry, Hard);
            AddEntry(demonicEntry, Demonic);
            AddEntry(lunaticEntry, Lunatic);
            AddEntry(backEntry, OnCancel);
        }

        private void Normal(object sender, EventArgs e)
        {
            // The lives argument matches the Panic count promised in each entry's tooltip: 3, 2, 1
            // and 0.
            CreateGame(GameDifficulty.Normal, 3);
        }

        private void Hard(object sender, EventArgs e)
        {
            CreateGame(GameDifficulty.Hard, 2);
        }

        private void Demonic(object sender, EventArgs e)
        {
            CreateGame(GameDifficulty.Demonic, 1);
        }

        private void Lunatic(object sender, EventArgs e)
        {
            CreateGame(GameDifficulty.Lunatic, 0);
        }

        private void Golden(object sender, EventArgs e)
        {
            CreateGame(GameDifficulty.Golden, 0);
        }

        private void CreateGame(GameDifficulty difficulty, int lives)
        {
            // With nobody signed in on this controller, the sign-in guide is shown for one pane,
            // not limited to online profiles, and the selection is dropped; the player has to
            // choose again after signing in.
            if (Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[PlayerIndex.Value] == null)
            {
                // If showing the guide throws, the empty catch lets execution fall through and the
                // game starts without a signed-in gamer.
                try
                {
                    Microsoft.Xna.Framework.GamerServices.Guide.ShowSignIn(1, false);
                    return;
                }
                catch (Exception)
                {
                }
            }

            // The description object was passed in by the caller and is changed in place, so it
            // carries these values into the GameplayScene.
            gameStartDescription.Difficulty = difficulty;
            gameStartDescription.StartLives = lives;

            LoadingScene.Load(PlayerIndex.Value, true, new GameplayScene(gameStartDescription));
        }

        #endregion
    }
}
