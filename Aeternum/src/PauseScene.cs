/*
 * Pauses play with a radial menu over a darkening overlay. Begin stops the music and adds Resume,
 * a Purchase entry only in trial mode, then Options and Quit. Resume restarts the music and exits,
 * while Quit and cancel open a quit confirmation instead of leaving directly. Update moves the
 * menu aside while another scene covers it, fades the overlay with the transition, and drops the
 * Purchase entry once trial mode ends.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
	internal class PauseScene : RadialMenu
	{
		private RadialMenuEntry resumeEntry;
		private RadialMenuEntry purchaseEntry;
		private RadialMenuEntry optionsEntry;
		private RadialMenuEntry exitEntry;
		private Sprite background;
		/// <summary>
		/// Trial state as seen at Begin; each Update compares it with the live state to detect a
		/// purchase made while paused.
		/// </summary>
		private bool wasTrial;

		public PauseScene()
		{
			this.TransitionOnTime = TimeSpan.FromSeconds(0.2);
			this.TransitionOffTime = TimeSpan.FromSeconds (0.2);
			EntryRotationFactor = MathHelper.Pi * 0.2f;
			CircleRadius = new Vector2(2f);
			CirclePosition = new Vector2(0f);
			ButtonCancel = false;

			this.resumeEntry = new RadialMenuEntry(this, "Resume", "Return to playing");
			this.purchaseEntry = new RadialMenuEntry(this, "Purchase", "Buy the full game", false);
			this.optionsEntry = new RadialMenuEntry(this, "Options", "Set game options");
			this.exitEntry = new RadialMenuEntry(this, "Quit", "Exit to main menu");
		}

		public override void Begin()
		{
			base.Begin();

			// Depth sorting is switched on so the overlay's Depth of -100 sets its draw order
			// against the menu items.
			MainLayer.SortComparer = DepthComparer.Instance;

			MainLayer.Add(background = new Sprite(Screen.WhiteBox, new Vector2(1f))
				{
					Depth = -100,
					Color = Color.Transparent,
					Scale = new Vector2(640f, 360f)
				});

			AddEntry(resumeEntry, ResumeEntrySelected);
			wasTrial = AeternumGame.IsTrialMode;
			if (AeternumGame.IsTrialMode)
			{
				// Reading the signed-in gamer's privileges can throw. Any exception is swallowed,
				// leaving IsEnabled as constructed, and the entry is still added.
				try
				{
					if (Gamer.SignedInGamers[PlayerIndex.Value] != null)
					{
						purchaseEntry.IsEnabled = Gamer.SignedInGamers[PlayerIndex.Value].Privileges.AllowPurchaseContent;
					}
				}
				catch (Exception)
				{
				}

				AddEntry(purchaseEntry, PurchaseEntrySelected);
			}
			AddEntry(optionsEntry, OptionsEntrySelected);
			AddEntry(exitEntry, OnCancel);

			AudioManager.PauseMusic();
			AudioManager.PlayCue("Pause");
		}

		private void ResumeEntrySelected(object sender, EventArgs e)
		{
			AudioManager.ResumeMusic();
			ExitScene();
		}

		private void PurchaseEntrySelected(object sender, EventArgs e)
		{
			try
			{
				Guide.ShowMarketplace(PlayerIndex.Value);
			}
			catch (Exception)
			{
			}
		}

		private void OptionsEntrySelected(object sender, EventArgs e)
		{
			Engine.AddScene(new OptionsScene(), PlayerIndex.Value);
		}

		/// <summary>
		/// Cancel does not close the pause menu; it opens a quit confirmation on top for the same
		/// player.
		/// </summary>
		protected override void OnCancel()
		{
			Engine.AddScene(new QuitConfirmScene(), PlayerIndex.Value);
		}

		public override void Update(GameTime gameTime, bool otherSceneHasFocus, bool coveredByOtherScene)
		{
			// The base always receives false for coverage. The real flag is used only to move the
			// circle to -4, -0.6 while another scene, such as options, covers this one.
			base.Update(gameTime, otherSceneHasFocus, false);

			if (coveredByOtherScene)
			{
				CirclePosition = new Vector2(-4f, -0.6f);
			}
			else
			{
				CirclePosition = new Vector2(0f, 0f);
			}

			// Overlay alpha follows the eased value of 1 - TransitionPosition, reaching 0.3 of
			// black when that value is 1.
			background.Color = Color.Black * 0.3f * Easing.Transform(Ease.QuadraticInOut, 1 - TransitionPosition);

			// Runs once: after the purchase entry and its text are removed, the flag is cleared.
			if (wasTrial && !AeternumGame.IsTrialMode)
			{
				MenuEntries.Remove(purchaseEntry);
				purchaseEntry.Text.RemoveSelf();
				wasTrial = false;
			}
		}
	}
}
