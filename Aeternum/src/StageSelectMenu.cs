/*
 * Radial menu that picks a starting stage, writes it into the game start description and opens a
 * difficulty menu for the same player. Entries are built in the constructor, with stages 2 to 4
 * also taking a flag from Options. They are registered with their handlers only in Begin.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxteTia.Escapement;
using IxteTia.Escapement.Input;

namespace IxteTia.Aeternum
{
	class StageSelectMenu : RadialMenu
	{
		GameStartDescription gameStartDescription;
		RadialMenuEntry stage01Entry;
		RadialMenuEntry stage02Entry;
		RadialMenuEntry stage03Entry;
		RadialMenuEntry stage04Entry;
		RadialMenuEntry backEntry;
		
		public StageSelectMenu(GameStartDescription gameStartDescription)
		{
			this.ShowTooltip = true;
			this.ButtonCancel = true;
			
			this.CirclePosition = new Vector2(-1.0f, 1.5f);
			this.CircleRadius = new Vector2(4.0f, 1.5f);
			
			this.gameStartDescription = gameStartDescription;
			
			this.stage01Entry = new RadialMenuEntry(this, "Stage 1", "The grassy path.");
			this.stage02Entry = new RadialMenuEntry(this, "Stage 2", "The hallway.", Options.Stage02Unlocked);
			this.stage03Entry = new RadialMenuEntry(this, "Stage 3", "The library.", Options.Stage03Unlocked);
			this.stage04Entry = new RadialMenuEntry(this, "Stage 4", "The auditorium.", Options.Stage04Unlocked);
			// Back is wired to the inherited OnCancel handler rather than a handler of its own.
			this.backEntry = new RadialMenuEntry(this, "Back", "Return to main menu");
		}
		
		public override void Begin()
		{
			base.Begin();
			this.AddEntry(this.stage01Entry, new EventHandler(this.Stage01Selected));
			this.AddEntry(this.stage02Entry, new EventHandler(this.Stage02Selected));
			this.AddEntry(this.stage03Entry, new EventHandler(this.Stage03Selected));
			this.AddEntry(this.stage04Entry, new EventHandler(this.Stage04Selected));
			this.AddEntry(this.backEntry, new EventHandler(this.OnCancel));
		}
		
		private void Stage01Selected(object sender, EventArgs e)
		{
			this.gameStartDescription.StartStage = Stages.Stage1;
			// PlayerIndex.Value throws if the nullable index holds no value, so a player must be
			// tied to the menu before any stage is picked.
			Engine.AddScene(new DifficultyMenu(this.gameStartDescription), this.PlayerIndex.Value);
		}
		
		private void Stage02Selected(object sender, EventArgs e)
		{
			this.gameStartDescription.StartStage = Stages.Stage2;
			Engine.AddScene(new DifficultyMenu(this.gameStartDescription), this.PlayerIndex.Value);
		}
		
		private void Stage03Selected(object sender, EventArgs e)
		{
			this.gameStartDescription.StartStage = Stages.Stage3;
			Engine.AddScene(new DifficultyMenu(this.gameStartDescription), this.PlayerIndex.Value);
		}

		private void Stage04Selected(object sender, EventArgs e)
		{
			this.gameStartDescription.StartStage = Stages.Stage4;
			Engine.AddScene(new DifficultyMenu(this.gameStartDescription), this.PlayerIndex.Value);
		}
    }
}
