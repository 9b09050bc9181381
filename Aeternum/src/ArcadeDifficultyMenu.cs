/*
 * Shows a radial menu of difficulty choices and starts an arcade game from the pick. The
 * constructor builds the entries and keeps the shared GameStartDescription, and Begin registers
 * each entry with its handler. Each difficulty handler sends a difficulty and a starting life
 * count to CreateGame, which writes them into the description and loads a GameplayScene with it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
	/// <summary>
	/// The difficulty menu which lets you pick a difficulty
	/// </summary>
	class ArcadeDifficultyMenu : RadialMenu
	{
		private GameStartDescription gameStartDescription;

		private RadialMenuEntry normalEntry;
		private RadialMenuEntry hardEntry;
		private RadialMenuEntry demonicEntry;
		private RadialMenuEntry lunaticEntry;
		private RadialMenuEntry backEntry;

		#region Initialization

		public ArcadeDifficultyMenu(GameStartDescription gameStartDescription)
			: base()
		{
			ShowTooltip = true;

			CirclePosition = new Vector2(-1, 1.5f);
			CircleRadius = new Vector2(4, 1.5f);

			this.gameStartDescription = gameStartDescription;

			normalEntry = new RadialMenuEntry(this, "Normal", "A leisurely stroll.");
			hardEntry = new RadialMenuEntry(this, "Hard", "Tough, but fair.");
			demonicEntry = new RadialMenuEntry(this, "Demonic", "Not to be trifled with.");
			lunaticEntry = new RadialMenuEntry(this, "Lunatic", "For the truly mad.");
			backEntry = new RadialMenuEntry(this, "Back", "Return to main menu");
		}

		public override void Begin()
		{
			base.Begin();

			// Back is wired to the menu's own cancel handling rather than a game start.
			AddEntry(normalEntry, Normal);
			AddEntry(hardEntry, Hard);
			AddEntry(demonicEntry, Demonic);
			AddEntry(lunaticEntry, Lunatic);
			AddEntry(backEntry, this.OnCancel);
		}

		/// <summary>
		/// Starting lives shrink as difficulty rises, from 3 on Normal to 0 on Lunatic.
		/// </summary>
		private void Normal(object sender, EventArgs e) { CreateGame(GameDifficulty.Normal, 3); }
		private void Hard(object sender, EventArgs e) { CreateGame(GameDifficulty.Hard, 2); }
		private void Demonic(object sender, EventArgs e) { CreateGame(GameDifficulty.Demonic, 1); }
		private void Lunatic(object sender, EventArgs e) { CreateGame(GameDifficulty.Lunatic, 0); }
		private void Golden(object sender, EventArgs e) { CreateGame(GameDifficulty.Golden, 0); }

		private void CreateGame(GameDifficulty difficulty, int lives)
		{
			// PlayerIndex is nullable, so it must be set before any entry can be chosen.
			SignedInGamer s = SignedInGamer.SignedInGamers[PlayerIndex.Value];
			if (s == null)
			{
				// With no gamer signed in, the one-pane sign-in guide opens and no game starts. If
				// opening the guide throws, the exception is swallowed and the game starts anyway.
				try { Guide.ShowSignIn(1, false); return; }
				catch { }
			}

			gameStartDescription.Difficulty = difficulty;
			gameStartDescription.StartLives = lives;

			LoadingScene.Load(PlayerIndex, true, new GameplayScene(gameStartDescription));
		}
		#endregion
	}
}
