using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Input;
using Microsoft.Xna.Framework.Content;

namespace IxteTia.Aeternum
{
	/// <summary>
	/// Determines the direction of the menu.
	/// </summary>
	public enum MenuDirection
	{	Vertical,
		Horizontal
	}

	/// <summary>
	/// Represents a menu
	/// </summary>
	class MenuScene : Scene
	{
        /// <summary>
		/// Gets a value indicating the current menu direction.
		/// </summary>
		public MenuDirection Direction { get; protected set; }

		/// <summary>
		/// Determines whether the menu wraps from first to last entry or will stop at first/last entry.
		/// </summary>
		public bool LoopMenu { get; protected set; }
		
		/// <summary>
		/// The currently selected entry
		/// </summary>
		public int SelectedEntry { get; protected set; }

		/// <summary>
		/// Gets a value indicating whether an entry in the menu was selected
		/// </summary>
		public bool IsEntrySelected { get; private set; }

		/// <summary>
		/// Whether pressing cancel exits the menu.
		/// </summary>
		public bool ButtonCancel { get; protected set; }

		/// <summary>
		/// A list of all menu entries in the menu
		/// </summary>
		public List<MenuEntry> MenuEntries { get; private set; }

		/// <summary>
		/// Key repeat: the first press acts at once (Pre). Holding then waits PreWait before
		/// repeating every PostWait (Post).
		/// </summary>
		enum WaitMode
		{
			Pre, Post
		}
		float waitTimer;
		WaitMode waitMode;
		/// <summary>
		/// Both values are in seconds and are counted down by Elapsed. With 0.5 and 0.1, a held key
		/// acts at 0 s, 0.5 s, 0.6 s, 0.7 s and so on.
		/// </summary>
		public float PreWait { get; protected set; }
		public float PostWait { get; protected set; }

		/// <summary>
		/// Creates a new MenuScene instance
		/// </summary>
		public MenuScene()
		{
			Direction = MenuDirection.Vertical;

			TransitionOnTime = TimeSpan.FromSeconds(0.5);
			TransitionOffTime = TimeSpan.FromSeconds(0.5);

			ButtonCancel = true;

			IsEntrySelected = false;
			MenuEntries = new List<MenuEntry>();

			PreWait = 0.5f;
			PostWait = 0.1f;
		}

		/// <summary>
		/// Handles input for the menu
		/// </summary>
		public override void HandleInput()
		{
			// Input is ignored during transitions, so no selection can fire while the menu slides
			// in or out.
			if (SceneState != SceneState.Active)
			{
				return;
			}

			if (ButtonCancel)
			{
				// Cancel is checked before the empty-list return, so it still works on a menu with
				// no entries.
				if (InputManager.IsActionTriggered("MenuCancel", PlayerIndex.Value))
				{
					AudioManager.PlayCue("MenuBack");
					OnCancel();
				}
			}

			// Everything below indexes MenuEntries[SelectedEntry], which requires at least one
			// entry.
			if (MenuEntries.Count < 1)
			{
				return;
			}

			// Releasing every direction resets repeat to Pre, so the next press acts immediately.
			if (!InputManager.IsActionPressed("MenuUp", PlayerIndex.Value)
				&& !InputManager.IsActionPressed("MenuRight", PlayerIndex.Value)
				&& !InputManager.IsActionPressed("MenuDown", PlayerIndex.Value)
				&& !InputManager.IsActionPressed("MenuLeft", PlayerIndex.Value))
			{
				waitTimer = 0;
				waitMode = WaitMode.Pre;
			}

			if (InputManager.IsActionTriggered("MenuOk", PlayerIndex.Value))
			{
				IsEntrySelected = true;
				MenuEntries[SelectedEntry].OnSelectEntry();
			}

			// In vertical menus, left and right change the entry's value while up and down move
			// the selection. Horizontal menus swap these roles. The else-if chain handles only one
			// direction per frame.
			if (Direction == MenuDirection.Vertical)
			{
				if (InputManager.IsActionPressed("MenuLeft", PlayerIndex.Value))
				{
					switch (waitMode)
					{
						case WaitMode.Pre:
							MenuEntries[SelectedEntry].OnDecreaseEntry();
							waitTimer = PreWait;
							waitMode = WaitMode.Post;
							break;
						case WaitMode.Post:
							// The timer resets to PostWait without carrying over the overshoot, so
							// a repeat can drift by up to one frame.
							waitTimer -= Elapsed;
							if (waitTimer <= 0)
							{
								waitTimer = PostWait;
								MenuEntries[SelectedEntry].OnDecreaseEntry();
							}
							break;
					}
				}
				else if (InputManager.IsActionPressed("MenuRight", PlayerIndex.Value))
				{
					switch (waitMode)
					{
						case WaitMode.Pre:
							MenuEntries[SelectedEntry].OnIncreaseEntry();
							waitTimer = PreWait;
							waitMode = WaitMode.Post;
							break;
						case WaitMode.Post:
							waitTimer -= Elapsed;
							if (waitTimer <= 0)
							{
								waitTimer = PostWait;
								MenuEntries[SelectedEntry].OnIncreaseEntry();
							}
							break;
					}
				}

				else if (InputManager.IsActionPressed("MenuUp", PlayerIndex.Value))
				{
					switch (waitMode)
					{
						case WaitMode.Pre:
							PreviousEntry();
							waitTimer = PreWait;
							waitMode = WaitMode.Post;
							break;
						case WaitMode.Post:
							waitTimer -= Elapsed;
							if (waitTimer <= 0)
							{
								waitTimer = PostWait;
								PreviousEntry();
							}
							break;
					}
				}
				else if (InputManager.IsActionPressed("MenuDown", PlayerIndex.Value))
				{
					switch (waitMode)
					{
						case WaitMode.Pre:
							NextEntry();
							waitTimer = PreWait;
							waitMode = WaitMode.Post;
							break;
						case WaitMode.Post:
							waitTimer -= Elapsed;
							if (waitTimer <= 0)
							{
								waitTimer = PostWait;
								NextEntry();
							}
							break;
					}
				}
			}
			else
			{
				if (InputManager.IsActionPressed("MenuUp", PlayerIndex.Value))
				{
					switch (waitMode)
					{
						case WaitMode.Pre:
							MenuEntries[SelectedEntry].OnDecreaseEntry();
							waitTimer = PreWait;
							waitMode = WaitMode.Post;
							break;
						case WaitMode.Post:
							waitTimer -= Elapsed;
							if (waitTimer <= 0)
							{
								waitTimer = PostWait;
								MenuEntries[SelectedEntry].OnDecreaseEntry();
							}
							break;
					}
				}
				else if (InputManager.IsActionPressed("MenuDown", PlayerIndex.Value))
				{
					switch (waitMode)
					{
						case WaitMode.Pre:
							MenuEntries[SelectedEntry].OnIncreaseEntry();
							waitTimer = PreWait;
							waitMode = WaitMode.Post;
							break;
						case WaitMode.Post:
							waitTimer -= Elapsed;
							if (waitTimer <= 0)
							{
								waitTimer = PostWait;
								MenuEntries[SelectedEntry].OnIncreaseEntry();
							}
							break;
					}
				}

				else if (InputManager.IsActionPressed("MenuLeft", PlayerIndex.Value))
				{
					switch (waitMode)
					{
						case WaitMode.Pre:
							PreviousEntry();
							waitTimer = PreWait;
							waitMode = WaitMode.Post;
							break;
						case WaitMode.Post:
							waitTimer -= Elapsed;
							if (waitTimer <= 0)
							{
								waitTimer = PostWait;
								PreviousEntry();
							}
							break;
					}
				}
				else if (InputManager.IsActionPressed("MenuRight", PlayerIndex.Value))
				{
					switch (waitMode)
					{
						case WaitMode.Pre:
							NextEntry();
							waitTimer = PreWait;
							waitMode = WaitMode.Post;
							break;
						case WaitMode.Post:
							waitTimer -= Elapsed;
							if (waitTimer <= 0)
							{
								waitTimer = PostWait;
								NextEntry();
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Invoked when the current selection has changed
		/// </summary>
		protected virtual void OnEntryChanged() { }

		/// <summary>
		/// Invoked when the menu is cancelled
		/// </summary>
		protected virtual void OnCancel()
		{
			IsEntrySelected = false;
			ExitScene();
		}

		/// <summary>
		/// Invoked when Back is pressed
		/// </summary>
		protected void OnCancel(object sender, EventArgs e)
		{
			OnCancel();
		}

        /// <summary>
        /// When invoked, the selection is moved to the previous entry
        /// </summary>
        private void PreviousEntry()
		{
			// Without LoopMenu, the selection clamps at 0 and neither OnEntryChanged nor the sound
			// fires.
			SelectedEntry--;

			if (SelectedEntry < 0)
			{
				if (LoopMenu)
				{
					SelectedEntry = MenuEntries.Count-1;
					OnEntryChanged();
					AudioManager.PlayCue("MenuUp");
				}
				else
				{
					SelectedEntry = 0;
				}
			}
			else
			{
				OnEntryChanged();
				AudioManager.PlayCue("MenuUp");
			}
		}

		/// <summary>
		/// When invoked, the selection is moved to the next entry
		/// </summary>
		private void NextEntry()
		{
			SelectedEntry++;

			// Without LoopMenu, the selection clamps at the last entry and neither OnEntryChanged
			// nor the sound fires.
			if (SelectedEntry > (MenuEntries.Count - 1))
			{
				if (LoopMenu)
				{
					SelectedEntry = 0;
					OnEntryChanged();
					AudioManager.PlayCue("MenuDown");
				}
				else
				{
					SelectedEntry = MenuEntries.Count-1;
				}
			}
			else
			{
				OnEntryChanged();
				AudioManager.PlayCue("MenuDown");
			}
		}

		/// <summary>
		/// Updates the menu and menu entries
		/// </summary>
		public override void Update(GameTime gameTime, bool otherSceneHasFocus, bool coveredByOtherScene)
		{
			base.Update(gameTime, otherSceneHasFocus, coveredByOtherScene);

			// Every entry is updated each frame and told whether it is the selected one.
			for (int i = 0; i < MenuEntries.Count; i++)
			{
				bool isSelected = (i == SelectedEntry);
				MenuEntries[i].Update(this, isSelected);
			}
		}
	}
}
