/*
 * Shows a ten-row high-score table for one game mode and difficulty at a time, in a bordered
 * window over a dimmed screen. The constructor builds the window, the mode and difficulty captions
 * with shoulder and D-pad hints, and ten Record rows; Begin adds them to the scene and fills them.
 * HandleInput cycles the mode with the shoulder buttons and the difficulty with left and right,
 * and each change calls UpdateRecordsView. That method reads the matching scores from ScoreManager
 * and colours at most one row orange. Draw fades everything with the transition.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Collections;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Input;
using IxteTia.Escapement.Utility;
using static IxteTia.Escapement.Global;

namespace IxteTia.Aeternum
{
	internal class RecordsScene : Scene
	{
		private Sprite backgroundFade;
		private Entity background;
		private BorderedSprite backgroundTexture;

		private Text modeText;
		private Text difficultyText;
		private PadButton modeBack;
		private PadButton modeForward;
		private PadButton diffBack;
		private PadButton diffForward;

		private List<Record> records;

		/// <summary>
		/// Each list pairs with the name list after it; currentMode and currentDifficulty index
		/// both lists of a pair.
		/// </summary>
		private List<GameMode> modes = new List<GameMode>() {
			GameMode.Normal, GameMode.Arcade, GameMode.Pacifist };
		private List<string> modeNames = new List<string>() {
			"Normal", "Arcade", "Pacifist" };
		private List<GameDifficulty> difficulties = new List<GameDifficulty>() {
			GameDifficulty.Normal, GameDifficulty.Hard, GameDifficulty.Demonic, GameDifficulty.Lunatic };
		private List<string> difficultyNames = new List<string>() {
			"Normal", "Hard", "Demonic", "Lunatic" };

		private int currentMode;
		private int currentDifficulty;

		/// <summary>
		/// Highlight target set by the three-argument constructor. The -1 in highlightRecord alone
		/// keeps every row unhighlighted, since rows run 0 to 9.
		/// </summary>
		private int highlightMode;
		private int highlightDiff;
		private int highlightRecord;

		/// <summary>
		/// Runs the parameterless constructor first, then replaces its -1 highlight values and
		/// opens on the page of the given mode and difficulty; index is the row to highlight.
		/// </summary>
		public RecordsScene (GameMode mode, GameDifficulty difficulty, int index) 
			: this ()
		{
			highlightMode = this.modes.IndexOf (mode);
			highlightDiff = (int)difficulty;
			highlightRecord = index;

			this.currentMode = this.modes.IndexOf (mode);
			this.currentDifficulty = this.difficulties.IndexOf (difficulty);
		}


		public RecordsScene ()
		{
			highlightMode = -1;
			highlightDiff = -1;
			highlightRecord = -1;

			TransitionOnTime = TimeSpan.FromSeconds(0.5);
			TransitionOffTime = TimeSpan.FromSeconds(0.5);

			// Full-screen dimmer at depth -1000; Draw sets its alpha each frame.
			this.backgroundFade = new Sprite(Screen.WhiteBox, new Vector2(0f, 0f))
			{
				Depth = -1000,
				Scale = new Vector2(640f, 360f),
				Color = Color.Transparent
			};

			// Owns the window, the captions and the button hints added below, and Draw fades it as
			// one unit.
			background = new Entity ()
			{
				Position = PixelsToMeters(640, 0),
				Color = Color.Transparent,
			};
			background.Add(backgroundTexture = new BorderedSprite(Fonts.TextboxTexture, new Vector2(560f, 0f))
				{
					Position = PixelsToMeters(0, 160),
					Color = Fonts.WindowColor,
					TextureBorderWidth = 32,
					Size = new Vector2(1120, 500),
					Sides = BorderedSpriteSides.Bottom | BorderedSpriteSides.Left | BorderedSpriteSides.Top | BorderedSpriteSides.Right,
					SpriteBorderWidth = PixelsToMeters(32),
				});
			background.Add (modeText = new Text (Fonts.TitleFont, "") {
				Position = PixelsToMeters (0, 70),
				HorizontalAlign = HorizontalAlign.Center,
				VerticalAlign = VerticalAlign.Bottom,
			});
			background.Add (modeBack = new PadButton (Buttons.LeftShoulder) {
				Position = PixelsToMeters (-150, 75),
			});
			background.Add (modeForward = new PadButton (Buttons.RightShoulder) {
				Position = PixelsToMeters (150, 75),
			});
			background.Add (difficultyText = new Text (Fonts.TitleFont, "") {
				Position = PixelsToMeters (0, 140),
				HorizontalAlign = HorizontalAlign.Center,
				VerticalAlign = VerticalAlign.Bottom,
			});
			background.Add (diffBack = new PadButton (Buttons.DPadLeft) {
				Position = PixelsToMeters (-150, 145),
			});
			background.Add (diffForward = new PadButton (Buttons.DPadRight) {
				Position = PixelsToMeters (150, 145),
			});

			records = new List<Record> (10);
			// Rows are stacked 45 pixels apart from y = 185, so row 0 sits at 185 and row 9 at
			// 590.
			for (int i = 0; i < 10; i++)
			{
				var record = new Record (i) {
					Position = PixelsToMeters (160, i * 45 + 185),
				};
				records.Add (record);
			}

		}

		public override void Begin()
		{
			base.Begin ();

			MainCamera.Position = PixelsToMeters (640, 360);

			// Each child of the background entity is also put on the main layer one by one, the
			// same pattern Record uses for its texts.
			MainLayer.Add(backgroundFade);
			Add(background);
			MainLayer.Add (backgroundTexture);
			MainLayer.Add (modeText);
			MainLayer.Add (modeBack);
			MainLayer.Add (modeForward);
			MainLayer.Add (difficultyText);
			MainLayer.Add (diffBack);
			MainLayer.Add (diffForward);

			for (int i = 0; i < 10; i++)
			{
				Add (records [i]);
			}

			// Fills the rows for the opening page once everything is in the scene.
			this.UpdateRecordsView ();
		}

		public override void HandleInput ()
		{
			if (InputManager.IsActionPressed("MenuCancel", PlayerIndex.Value))
			{
				ExitScene();
			}

			// Only one page change is handled per frame, because each branch returns after
			// refreshing.
			if (InputManager.IsButtonTriggered(Buttons.LeftShoulder, PlayerIndex.Value))
			{
				AudioManager.PlayCue("MenuUp");
				modeBack.PressButton ();
				currentMode--;
				// Wraps around: stepping back from Normal (0) goes to Pacifist (2).
				if (currentMode < 0)
					currentMode = modes.Count - 1;
				UpdateRecordsView ();
				return;
			}
			if (InputManager.IsButtonTriggered(Buttons.RightShoulder, PlayerIndex.Value))
			{
				AudioManager.PlayCue("MenuDown");
				modeForward.PressButton ();
				currentMode++;
				// Stepping forward from Pacifist (2) wraps to Normal (0).
				if (currentMode >= modes.Count)
					currentMode = 0;
				UpdateRecordsView ();
				return;
			}

			if (InputManager.IsActionTriggered("MenuLeft", PlayerIndex.Value))
			{
				AudioManager.PlayCue("MenuChoose");
				diffBack.PressButton ();
				currentDifficulty--;
				// Difficulty wraps the same way, from Normal (0) back to Lunatic (3).
				if (currentDifficulty < 0)
					currentDifficulty = difficulties.Count - 1;
				UpdateRecordsView ();
				return;
			}
			if (InputManager.IsActionTriggered("MenuRight", PlayerIndex.Value))
			{

				AudioManager.PlayCue("MenuChoose");
				diffForward.PressButton ();
				currentDifficulty++;
				// Stepping forward from Lunatic (3) wraps to Normal (0).
				if (currentDifficulty >= difficulties.Count)
					currentDifficulty = 0;
				UpdateRecordsView ();
				return;
			}
		}

		private void UpdateRecordsView ()
		{
			modeText.SetText (modeNames [currentMode]);
			difficultyText.SetText (difficultyNames [currentDifficulty]);

			GameMode mode = modes [currentMode];
			GameDifficulty difficulty = difficulties [currentDifficulty];

			// A mode with no entry in ScoreManager.Records is initialised first, so the indexing
			// below finds a table. The loop then reads ten records for the chosen difficulty.
			if (!ScoreManager.Records.ContainsKey ((int)mode))
				ScoreManager.InitializeMode (mode);

			for (int i = 0; i < 10; i++)
			{
				ScoreRecord record = ScoreManager.Records [(int)mode] [(int)difficulty] [i];

				records [i].Set (record.Name, record.Score, record.Stage, record.Continues);

				// Every row is recoloured on each refresh, so orange shows only on the exact page
				// and row it was set for and turns back to white when the player pages away.
				if (highlightMode == currentMode &&
				    highlightDiff == currentDifficulty &&
				    highlightRecord == i) {
					records [i].SetColor (Color.Orange);
				} else {
					records [i].SetColor (Color.White);
				}
			}
		}

		public override void Draw()
		{
			// Colours are set before base.Draw, so this frame uses them: TransitionPosition 0
			// gives black at 0.5 alpha, and TransitionPosition 1 gives full transparency.
			backgroundFade.Color = Color.Black * 0.5f * (1f - TransitionPosition);
			// The window uses BackOut and the rows use ExpoOut on the same progress, so they fade
			// in on different curves.
			background.Color = Color.White * Easing.Transform (Ease.BackOut, 1 - TransitionPosition);
			for (int i = 0; i < 10; i++)
			{
				records [i].Color = Color.White * Easing.Transform (Ease.ExpoOut, 1 - TransitionPosition);
			}
			base.Draw ();
		}
	}
}
