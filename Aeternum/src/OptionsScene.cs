/*
 * Builds an options menu on a radial menu whose entries change sound volume, music volume, screen
 * scale and the dialogue setting in place. Each handler writes the new value, then rewrites its
 * own label from the value read back. Entries are created once in the constructor but attached to
 * the menu in Begin, where a hidden reset entry is added only if both triggers are held at that
 * moment. Leaving through Back goes through OnCancel, which saves the options before the base menu
 * closes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Input;

namespace IxteTia.Aeternum
{
	internal class OptionsScene : RadialMenu
	{
		private RadialMenuEntry soundVolumeEntry;
		private RadialMenuEntry musicVolumeEntry;
		private RadialMenuEntry screenSizeEntry;
		private RadialMenuEntry dialogueEntry;
		private RadialMenuEntry buttonConfigEntry;
		private RadialMenuEntry resetEntry;
		private RadialMenuEntry exitEntry;

		public OptionsScene ()
		{
			ButtonCancel = true;
			ShowTooltip = false;
			CirclePosition = new Vector2(0.5f, 0f);
			CircleRadius = new Vector2(2f, 2.5f);

			// Labels use the 0% format, so a volume of 0.5 reads "50%". Each step of 0.05 moves it
			// five points, so one increase from 0.5 gives 0.55 and "55%".
			this.soundVolumeEntry = new RadialMenuEntry(this, string.Format("Sound Volume: {0:0%}", AudioManager.SoundVolume), "Change the volume of sound effects.");
			this.soundVolumeEntry.Increased += delegate(MenuEntry entry)
			{
				// The label is rebuilt from AudioManager.SoundVolume after the change rather than
				// from a local sum, so it shows whatever value the setter kept.
				AudioManager.SoundVolume += 0.05f;
				((RadialMenuEntry)entry).Text.SetText(string.Format("Sound Volume: {0:0%}", AudioManager.SoundVolume));
				// A cue plays after each sound change so the new effect volume is heard at once;
				// the music handlers play no cue.
				AudioManager.PlayCue("EnemyDeath");
			};
			this.soundVolumeEntry.Decreased += delegate(MenuEntry entry)
			{
				AudioManager.SoundVolume -= 0.05f;
				((RadialMenuEntry)entry).Text.SetText(string.Format("Sound Volume: {0:0%}", AudioManager.SoundVolume));
				AudioManager.PlayCue("EnemyDeath");
			};

			this.musicVolumeEntry = new RadialMenuEntry(this, string.Format("Music Volume: {0:0%}", AudioManager.MusicVolume), "Change the volume of game music.");
			this.musicVolumeEntry.Increased += delegate(MenuEntry entry)
			{
				AudioManager.MusicVolume += 0.05f;
				((RadialMenuEntry)entry).Text.SetText(string.Format("Music Volume: {0:0%}", AudioManager.MusicVolume));
			};
			this.musicVolumeEntry.Decreased += delegate(MenuEntry entry)
			{
				AudioManager.MusicVolume -= 0.05f;
				((RadialMenuEntry)entry).Text.SetText (string.Format("Music Volume: {0:0%}", AudioManager.MusicVolume));
			};

			// The scale steps by 0.01, one percentage point per press: 1.0 shows "100%", and one
			// increase gives 1.01 and "101%".
			this.screenSizeEntry = new RadialMenuEntry(this, string.Format("Screen Size: {0:0%}", Engine.Instance.Screen.BackbufferScale), "Change the screen size to fit your TV.");
			this.screenSizeEntry.Increased += delegate(MenuEntry entry)
			{
				Engine.Instance.Screen.BackbufferScale += 0.01f;
				((RadialMenuEntry)entry).Text.SetText(string.Format("Screen Size: {0:0%}", Engine.Instance.Screen.BackbufferScale));
			};
			this.screenSizeEntry.Decreased += delegate(MenuEntry entry)
			{
				Engine.Instance.Screen.BackbufferScale -= 0.01f;
				((RadialMenuEntry)entry).Text.SetText(string.Format("Screen Size: {0:0%}", Engine.Instance.Screen.BackbufferScale));
			};

			this.dialogueEntry = new RadialMenuEntry(this, string.Format("Show Dialogue: {0}", (Options.ShowDialogues ? "yes" : "no")), "Change whether to show dialogue in game.");
			// Both directions are wired to the same toggle, so a press either way flips the yes/no
			// value.
			this.dialogueEntry.Increased += this.ToggleDialogueEntry;
			this.dialogueEntry.Decreased += this.ToggleDialogueEntry;

			// These three entries have no Increased or Decreased handlers; they act only through
			// the handlers passed to AddEntry in Begin.
			this.resetEntry = new RadialMenuEntry(this, "Reset Game Data", "Clears all stored game data");
			this.buttonConfigEntry = new RadialMenuEntry(this, "Button Config", "Modify your button configuration.");
			this.exitEntry = new RadialMenuEntry(this, "Back", "Return to the main menu.");

		}

		private void ToggleDialogueEntry(MenuEntry entry)
		{
			Options.ShowDialogues = !Options.ShowDialogues;
			((RadialMenuEntry)entry).Text.SetText(string.Format("Show Dialogue: {0}", (Options.ShowDialogues ? "yes" : "no")));
		}

		public override void Begin()
		{
			base.Begin ();

			// Entries are added in display order each time the scene begins. A null handler leaves
			// the adjustable entries to their Increased and Decreased events.
			AddEntry(soundVolumeEntry, null);
			AddEntry(musicVolumeEntry, null);
			AddEntry(screenSizeEntry, null);
			AddEntry(dialogueEntry, null);
			AddEntry(buttonConfigEntry, ButtonConfigSelected);
			// The reset entry appears only when both triggers are down for this scene's player
			// during Begin; otherwise the menu holds six entries.
			if (InputManager.IsButtonPressed(Buttons.LeftTrigger, PlayerIndex.Value) && InputManager.IsButtonPressed(Buttons.RightTrigger, PlayerIndex.Value))
			{
				AddEntry(resetEntry, ResetSelected);
			}
			AddEntry(exitEntry, OnCancel);
		}

		private void ButtonConfigSelected(object sender, EventArgs e)
		{
			Engine.AddScene(new ButtonConfigScene(), PlayerIndex.Value);
		}

		private void ResetSelected(object sender, EventArgs e)
		{
			// After Options.Reset, every adjustable label is rebuilt from the live values so the
			// menu matches the reset state. The reset entry's text and its menu slot are then both
			// removed, so it leaves the menu.
			Options.Reset();
			soundVolumeEntry.Text.SetText(string.Format("Sound Volume: {0:0%}", AudioManager.SoundVolume));
			musicVolumeEntry.Text.SetText(string.Format("Music Volume: {0:0%}", AudioManager.MusicVolume));
			screenSizeEntry.Text.SetText(string.Format("Screen Size: {0:0%}", Engine.Instance.Screen.BackbufferScale));
			dialogueEntry.Text.SetText(string.Format("Show Dialogue: {0}", (Options.ShowDialogues ? "yes" : "no")));
			resetEntry.Text.RemoveSelf();
			MenuEntries.Remove (resetEntry);
		}

		protected override void OnCancel()
		{
			// Saving comes before the base cancel, so changes are stored on any path that calls
			// OnCancel, including the Back entry.
			Options.Save ();
			base.OnCancel();
		}
	}
}
