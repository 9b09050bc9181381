/*
 * Boots the game on top of Engine: a 1280x720 window, optional simulated trial mode chosen by the
 * first command-line argument, global managers, preloaded content, audio and the first scenes. The
 * static members give other code access to trial state, gamer services, the shared save device and
 * the engine's content manager. SaveDevice stays null, and Update skips it, until SetStorage has
 * run.
 */
using System;
using EasyStorage;
using Microsoft.Xna.Framework;
using IxteTia.Escapement;
using Microsoft.Xna.Framework.GamerServices;
using IxteTia.Escapement.Utility;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Particles;
using IxteTia.Escapement.Components;
using Microsoft.Xna.Framework.Content;
using IxteTia.Escapement.Ballistics;

namespace IxteTia.Aeternum
{
	/// <summary>
	/// This is the main type for your game.
	/// </summary>
	class AeternumGame : Engine
	{
		public const string SaveContainerName = "Aeternum";
		
		public static bool IsTrialMode
		{
			get
			{
				// Uses the trial counter when the constructor added one for a trial argument;
				// otherwise it asks the platform guide.
				var game = Instance as AeternumGame;
				if (game.trialModeCounter != null)
				{
					return game.trialModeCounter.IsTrialMode;
				}
				else
				{
					return global::Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;
				}
			}
		}

		public static GamerServicesComponent GamerServices { get; private set; }

		public static SharedSaveDevice SaveDevice { get; private set; }

		private TrialModeCounter trialModeCounter;

		public static ContentManager GlobalContent => Instance.Content;

		public AeternumGame(string[] args)
			: base(1280, 720, SaveContainerName)
		{
			Components.Add(new GamerServicesComponent(this));

			//Add the trial counter
			if(args != null && args.Length > 0 && args[0].ToLower() == "trial")
			{
				Guide.SimulateTrialMode = true;
				Components.Add(trialModeCounter = new TrialModeCounter(this));
			}
		}
		
		protected override void Initialize()
		{
			EasyStorageSettings.SetSupportedLanguages(Language.English);

			// In XNA, base.Initialize calls LoadContent, so fonts, audio and the preloaded sprites
			// are ready before the managers and scenes below are set up.
			base.Initialize();
			ParticleManager.Initialize(2000);
			PowerupManager.Initialize(1600);
			BulletManager.Initialize(GraphicsDevice, Content);
			AddScene(new MainMenuBackgroundScene());
			AddScene(new LogoScene());
			AddScene(new SplashScene());
		}

		protected override void LoadContent()
		{
			base.LoadContent();
			Fonts.LoadContent(Content);
			
			AudioManager.Initialize("Aeternum.xgs", "Sound Bank.xsb", "Sound Effects.xwb", "Music Bank.xwb");
			
			//Set cue limits if necessary
			AudioManager.AddCueLimit("EnemyHit", 0.05f);
			AudioManager.AddCueLimit("EnemyHit2", 0.1f);
			AudioManager.AddCueLimit("EnemyDeath", 0.08f);
			AudioManager.AddCueLimit("Pickup", 0.05f);

			//Preload the playable characters while in the splash screen
			Content.Load<AnimatedSprite>("Sprites\\Ellica");
			Content.Load<AnimatedSprite>("Sprites\\MajinNekoRed");
			Content.Load<AnimatedSprite>("Sprites\\MajinNekoBlue");
			Content.Load<AnimatedSprite>("Sprites\\MajinNekoWhite");
			Content.Load<AnimatedSprite>("Sprites\\TechnoCorgi");
		}

		protected override void Update(GameTime gameTime)
		{
			AudioManager.Update();
			
			if (SaveDevice != null)
			{
				SaveDevice.Update(gameTime);
			}
			
			base.Update(gameTime);
		}

		public static void SetStorage(PlayerIndex playerIndex)
		{
			SaveDevice = new SharedSaveDevice();
			
			Instance.Components.Add(SaveDevice);

			// Answering both cancel and disconnect with Force keeps the device prompt in front of
			// the player rather than letting play go on without storage.
			SaveDevice.DeviceSelectorCanceled += (s, e) => e.Response = SaveDeviceEventResponse.Force;
			SaveDevice.DeviceDisconnected += (s, e) => e.Response = SaveDeviceEventResponse.Force;
			
			// Options and ScoreManager both subscribe, so both react to the same file-existence
			// results on the chosen device.
			SaveDevice.FileExistsCompleted += Options.OnFileExistsCompleted;
			SaveDevice.FileExistsCompleted += ScoreManager.OnFileExistsCompleted;

			SaveDevice.PromptForDevice();
		}
		
		//If we are already signed in, try to account for a sign out as best we can
		public static void OnGamerSignOut(object caller, SignedOutEventArgs e)
		{
			if (Session.IsActive)
			{
				// Takes the controller from the current scene so the reloaded menu stack stays
				// bound to the same player.
				var playerIndex = Session.Scene.PlayerIndex.Value;
				LoadingScene.Load(playerIndex, true,
					new MainMenuBackgroundScene(), new LogoScene(), new MainMenu());
			}
		}
	}
}
