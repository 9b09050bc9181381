/*
 * Shows the game-over screen as a radial menu with Retry and Exit over a dimmed backdrop. Begin
 * loads a per-scene ContentManager and cuts the title, swish and new-hiscore sprites from one
 * texture. Only in Normal, Arcade and Pacifist modes does it add the hiscore banner and an X
 * records prompt, and HandleInput checks the same modes. Draw sets every fade from
 * TransitionPosition each frame, and End releases what Begin loaded.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Input;
using IxteTia.Escapement.Utility;
using Microsoft.Xna.Framework.Content;

namespace IxteTia.Aeternum
{
	class GameOverScene : RadialMenu
	{
		ContentManager content;

		int scoreIndex;

		Sprite background;
		Entity gameOver;
		Sprite gameOverSwish;
		Sprite gameOverText;
		Sprite newHiscoreText;
		Entity options;
        Sprite recordsText;
        PadButton recordsButton;

		RadialMenuEntry retryEntry, exitEntry;

		public GameOverScene(int scoreIndex)
		{
			this.scoreIndex = scoreIndex;
			this.TransitionOnTime = TimeSpan.FromSeconds(0.5);
			this.TransitionOffTime = TimeSpan.FromSeconds(0.5);
			// A zero X radius puts every entry at X 0, so the ring becomes a column; an entry one
			// below the selection sits at Y = sin(1/3.5) * 2.5 + 1, about 1.70.
			this.CirclePosition = new Vector2(0, 1);
			this.CircleRadius = new Vector2(0, 2.5f);
			this.EntryRotationFactor = 0;
			this.ShowTooltip = false;

			// Cancel is ignored, so the menu is left by choosing an entry.
			this.ButtonCancel = false;

			retryEntry = new RadialMenuEntry(this, "Retry Stage", "Try this stage again from the beginning");
			exitEntry = new RadialMenuEntry(this, "Exit", "Return to main menu");
		}

		public override void Begin()
		{
			base.Begin();

            this.content = new ContentManager(Engine.Instance.Services, "Content");
			this.background = new Sprite(Screen.WhiteBox, new Vector2(1)) { Depth = -1000, Scale = new Vector2(640, 360), Color = Color.Transparent };
			this.Add(gameOver = new Entity() { Position = Global.PixelsToMeters(0, -100) });

			var gameOverTexture = content.Load<Texture2D>(@"Textures\Hud\gameover");
			gameOver.Add(this.gameOverSwish = new Sprite(gameOverTexture, new Vector2(256, 90)) { SourceRectangle = new Rectangle(0, 0, 512, 180) });
			gameOver.Add(this.gameOverText = new Sprite(gameOverTexture, new Vector2(256, 80)) { SourceRectangle = new Rectangle(0, 180, 512, 112) });
			// Visible only when ScoreManager reports a new high score, and added to the layer only
			// in the modes checked below.
			gameOver.Add(this.newHiscoreText = new Sprite(gameOverTexture, new Vector2(256, 0)) { Position = Global.PixelsToMeters(0, 320), IsVisible = ScoreManager.IsNewHighScore, SourceRectangle = new Rectangle(0, 448, 512, 64) });
            // Bobs the title: Y is 0 at value 0.25 and -0.1 at value 0.75, so it stays between
            // those two.
            gameOver.Add(new Interpolator(6, InterpolatorMode.PingPong, i => this.gameOverText.Y = (float)Math.Sin(i.Value * MathHelper.TwoPi) * 0.05f - 0.05f));

			this.options = new Entity();
            this.options.Add(this.recordsText = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>(@"Textures\Hud\titles")) { Depth = 120, SourceRectangle = new Rectangle(384, 448, 128, 32), Origin = new Vector2(0, 26), Color = Color.LightGray, Position = Global.PixelsToMeters(-460, 310) });
            this.options.Add(recordsButton = new PadButton(Buttons.X) { Depth = 120, Position = Global.PixelsToMeters(-500, 320) });

			MainLayer.Add(background);
			MainLayer.Add(gameOverSwish);
			MainLayer.Add(gameOverText);



			if (Session.Mode == GameMode.Normal || Session.Mode == GameMode.Arcade || Session.Mode == GameMode.Pacifist)
			{
				MainLayer.Add(recordsButton);
				MainLayer.Add(recordsText);
				MainLayer.Add(newHiscoreText);
			}

			// Retry is added first, so it takes index 0 and starts selected.
			AddEntry(retryEntry, RetryEntrySelected);
			AddEntry(exitEntry, ExitEntrySelected);
		}

		public override void End()
		{
			base.End();

			// The null check lets End run again without unloading twice.
			if (content != null)
			{
				content.Unload();
				content.Dispose();
				content = null;
			}
		}

		private void RetryEntrySelected(object sender, EventArgs e)
		{
			Session.UseContinue();
			ExitScene();
		}

		private void ExitEntrySelected(object sender, EventArgs e)
		{
			AudioManager.StopMusic();
			LoadingScene.Load(PlayerIndex.Value, true, new MainMenuBackgroundScene(), new LogoScene(), new MainMenu());
		}

		public override void HandleInput()
		{
			base.HandleInput();

			if (Session.Mode == GameMode.Normal || Session.Mode == GameMode.Arcade || Session.Mode == GameMode.Pacifist)
			{
				if (InputManager.IsButtonTriggered(Buttons.X, PlayerIndex.Value))
				{
					recordsButton.PressButton();
					// The records scene is pushed on top with this run's mode, difficulty and the
					// score index given to the constructor.
					Engine.AddScene(new RecordsScene(Session.Mode, Session.Difficulty, scoreIndex), PlayerIndex.Value);
				}
			}
		}

		public override void Draw()
		{
			// 1 - TransitionPosition is the shown amount: at TransitionPosition 0.5 the backdrop
			// is black at 0.5 * 0.5 = 25 percent.
			background.Color = Color.Black * 0.5f * (1 - TransitionPosition);

			gameOverSwish.Color = new Color(230, 240, 255) * Easing.Transform(Ease.Linear, 1 - TransitionPosition);
			gameOverText.Scale = Vector2.Lerp(new Vector2(5, 0.2f), Vector2.One, Easing.Transform(Ease.CubicOut, 1 - TransitionPosition));
			options.Color = Color.White * Easing.Transform(Ease.Linear, 1 - TransitionPosition);
			gameOverText.Color = Color.White * Easing.Transform(Ease.Linear, 1 - TransitionPosition);
			newHiscoreText.Color = Color.White * Easing.Transform(Ease.Linear, 1 - TransitionPosition);

            // While transitioning on, SineIn replaces the linear fade set above, so the title
            // stays faint longer.
            if (SceneState == SceneState.TransitionOn) gameOverText.Color = Color.White * Easing.Transform(Ease.SineIn, 1 - TransitionPosition);

			base.Draw();
		}
	}
}
