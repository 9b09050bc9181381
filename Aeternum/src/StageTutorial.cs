/*
 * Runs the tutorial stage as a coroutine script. The constructor builds the background and loads
 * the dialogues and an enemy bullet definition. Script then yields instructions lesson by lesson:
 * shooting, power and point pickups, focus, grazing and shields. Each lesson waits until the
 * player has done the action. The two small instructions at the top take a snapshot of power or
 * pickups when they are built and report completion once the count has grown past a margin.
 * Prompts go on the scene's tutorial layer and are removed when their lesson ends. On first runs,
 * finishing clears the first-run option and saves it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Scripting;
using IxteTia.Escapement.Input;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Game;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Utility;
using static IxteTia.Escapement.Global;

namespace IxteTia.Aeternum
{
	//Wait for Power going up
	class WaitForPowerGain : IInstruction
	{
		/// <summary>
		/// This is the power level that must be exceeded. It is fixed at construction, so the
		/// instruction must be created at the moment counting should start.
		/// </summary>
		private int targetPower;

		public bool IsComplete
		{
			get { return Session.Player.Power > targetPower; }
		}

		public WaitForPowerGain()
		{
			// Example: with power at 300 the target is 320, and IsComplete turns true only at 321
			// or more.
			targetPower = Session.Player.Power + 20;
		}

		public void Update(float dt)
		{
			//Do nothing
		}

		public void OnComplete()
		{
			//Do nothing
		}
	}

	//Wait for Points going up
	class WaitForPointGain : IInstruction
	{
		private int oldPickups;

		public bool IsComplete
		{
			// The comparison is strict. Starting from 4 pickups, completion needs 15, that is
			// eleven more.
			get { return ScoreManager.Pickups > oldPickups + 10; }
		}

		public WaitForPointGain()
		{
			oldPickups = ScoreManager.Pickups;
		}

		public void Update(float dt)
		{
			//Do nothing
		}

		public void OnComplete()
		{
			//Do nothing
		}
	}

	class StageTutorial : Stage
	{
		/// <summary>
		/// One shared helper; the script indexes it with a number of seconds to get a wait
		/// instruction.
		/// </summary>
		private WaitForSeconds Wait = new WaitForSeconds();

		private Entity background;
		private Sprite bgSky;
		private Dialogue tutorial01;
		private Dialogue tutorial02;
		private Dialogue tutorial04;
		private Dialogue tutorial05;
		private Dialogue tutorial06;
		private Dialogue tutorial07;
		private Dialogue tutorial08;
		private BulletDefinition basicBullet;

		public StageTutorial()
		{
			var tileSkySample = content.Load<Texture2D>("Textures\\Backgrounds\\tutorial");

			// The entity is tinted light steel blue. Its sky sprite is also added to the scene's
			// background layer.
			background = Session.Scene.Add(new Entity()
			{
				Color = Color.LightSteelBlue
			});
			background.Add(bgSky = new Sprite(tileSkySample, new Vector2(0, 180))
			{
				Scale = new Vector2(2),
				SamplerState = SamplerState.PointClamp,
			});
			Session.Scene.BackgroundLayer.Add(bgSky);

			tutorial01 = content.Load<Dialogue>("Dialogues\\tutorial01"); 
			tutorial02 = content.Load<Dialogue>("Dialogues\\tutorial02"); 
			tutorial04 = content.Load<Dialogue>("Dialogues\\tutorial04"); 
			tutorial05 = content.Load<Dialogue>("Dialogues\\tutorial05"); 
			tutorial06 = content.Load<Dialogue>("Dialogues\\tutorial06"); 
			tutorial07 = content.Load<Dialogue>("Dialogues\\tutorial07"); 
			tutorial08 = content.Load<Dialogue>("Dialogues\\tutorial08"); 

			basicBullet = content.Load<BulletDefinition>("Bullets\\Stage01\\MinionCat01");
		}

		public override IEnumerator<IInstruction> Script()
		{	
			// Power starts at 45 here and is raised to 300 for the power lesson further down.
			Session.Player.Power = 45;

			//Tutorial announcement
			AudioManager.PlayCue("Tutorial");
			
			Session.Scene.FadeIn();
			
			yield return Wait[4f];
			Session.ForceShowDialogue(tutorial01);
			// The null yield hands control back to the script runner right after the dialogue is
			// forced, before the next lesson is set up.
			yield return null;

			//Tutorial on shooting
			var attackButton = new PadButton(InputManager.InputSet["Fire1"].Buttons[0])
			{
				Position = PixelsToMeters(640, 600)
			};
			Session.Scene.TutorialLayer.Add(attackButton);

			var attackText = new Text(Fonts.TitleFont, "Hold FIRE to shoot")
			{
				Position = PixelsToMeters(640, 640),
				Scale = new Vector2(0.6f),
				HorizontalAlign = HorizontalAlign.Center,
				VerticalAlign = VerticalAlign.Bottom
			};
			Session.Scene.TutorialLayer.Add(attackText);

			// Fire must be held without a break for 2.5 seconds; a release starts the count again.
			var attackCondition = new WaitForActionHold(Session.Scene.PlayerIndex.Value, "Fire1", 2.5f);
			yield return attackCondition;

			attackText.RemoveSelf();
			attackButton.RemoveSelf();
			
			Session.ForceShowDialogue(tutorial02);
			yield return null;

			//Tutorial on Power
			Session.Player.Power = 300;

			var powerText = new Text(Fonts.TitleFont, "Fill your POWER to 400 then collect 10 POINT tokens")
			{
				Position = PixelsToMeters(640, 600),
				Scale = new Vector2(0.8f),
				HorizontalAlign = HorizontalAlign.Center,
				VerticalAlign = VerticalAlign.Bottom
			};
			Session.Scene.TutorialLayer.Add(powerText);

			var powerText2 = new Text(Fonts.TitleFont, "Get near tokens, or move far to the right to autocollect")
			{
				Position = PixelsToMeters(640, 640),
				Scale = new Vector2(0.6f),
				HorizontalAlign = HorizontalAlign.Center,
				VerticalAlign = VerticalAlign.Bottom
			};
			Session.Scene.TutorialLayer.Add(powerText2);
			
			//Spawn some easy enemies to get points off of
			do
			{
				// Each round has fourteen enemies: seven rows, each with one enemy heading to x 10
				// and one to x 11.
				var enemies01 = new List<Enemy>(7);
				for (var i = 0;i <7;i++)
				{
					// Rows span -2 to 2 in steps of 2/3. For i = 3, y = 3/6*4-2 = 0.
					var y = i/6f * 4f - 2f;
					var enemy = Session.AddEnemy<MajinNekoRed>(10, new WaypointPath(Ease.ExponentialInOut,
						new Vector2(14, y), new Vector2(10, y)));
					enemies01.Add(enemy);
					enemy.Path.Next(2f);

					var enemy2 = Session.AddEnemy<MajinNekoRed>(10, new WaypointPath(Ease.ExponentialInOut,
						new Vector2(14, y), new Vector2(11, y)));
					enemies01.Add(enemy2);
					enemy2.Path.Next(2f);
				}
				// A round ends on a power gain of more than 20, eleven new pickups or ten seconds,
				// whichever comes first. The enemies still present are then killed, and a new
				// round spawns while total pickups are 10 or fewer.
				yield return new WaitForAnyOf(new WaitForPowerGain(), new WaitForPointGain(), Wait[10f]);
				foreach (var enemy in enemies01)
				{
					enemy.Kill();
				}
			}
			while (ScoreManager.Pickups <= 10);

			yield return Wait[2f];

			powerText.RemoveSelf();
			powerText2.RemoveSelf();

			Session.ForceShowDialogue(tutorial04);
			yield return null;

			//Tutorial on focus
			var focusButton = new PadButton(InputManager.InputSet["Focus"].Buttons[0])
			{
				Position = PixelsToMeters(640, 600)
			};
			Session.Scene.TutorialLayer.Add(focusButton);

			var focusText = new Text(Fonts.TitleFont, "Hold FOCUS to see your heart and move slower to better dodge bullets")
			{
				Position = PixelsToMeters(640, 640),
				Scale = new Vector2(0.6f),
				HorizontalAlign = HorizontalAlign.Center,
				VerticalAlign = VerticalAlign.Bottom
			};
			Session.Scene.TutorialLayer.Add(focusText);

			var focusCondition = new WaitForActionHold(Session.Scene.PlayerIndex.Value, "Focus", 2.5f);
			yield return focusCondition;

			focusButton.RemoveSelf();
			focusText.RemoveSelf();

			Session.ForceShowDialogue(tutorial05);
			yield return null;
			
			//Tutorial on dodge
			var dodgeText = new Text(Fonts.TitleFont, "Collect at least 20 GRAZE without dying")
			{
				Position = PixelsToMeters(640, 600),
				Scale = new Vector2(0.8f),
				HorizontalAlign = HorizontalAlign.Center,
				VerticalAlign = VerticalAlign.Bottom
			};
			var dodgeText2 = new Text(Fonts.TitleFont, "Hint: Hold FOCUS and move slightly up or down to dodge.")
			{
				Position = PixelsToMeters(640, 640),
				Scale = new Vector2(0.6f),
				HorizontalAlign = HorizontalAlign.Center,
				VerticalAlign = VerticalAlign.Bottom			
			};
			Session.Scene.TutorialLayer.Add(dodgeText);
			Session.Scene.TutorialLayer.Add(dodgeText2);

			var enemies02 = new List<Enemy>(5);
			for (var i = 0; i < 5; i++)
			{
				// Five shooters fly from (12, -3) to x 11, spread from y -2.5 to 2.5 in steps of
				// 1.25.
				var y = (i / 4f) * 5f - 2.5f;
				var enemy = Session.AddEnemy<MajinNekoBlue>(10, new WaypointPath(Ease.ExponentialInOut,
	 				new Vector2(12, -3f), new Vector2(11, y)));
				enemy.NoClip = true;
				enemies02.Add(enemy);
				enemy.Path.Next(2f);
				enemy.SetAutoFire(2f, basicBullet, suppressible: true);
			}

			Session.Player.ShowGrazeRadius = true;

			// Polls once per yield until the session graze count reaches 20. There is no time
			// limit, so the lesson lasts as long as the player needs.
			while (Session.Graze < 20)
			{
				yield return null;
			}

			// The graze radius is hidden and the shooters are killed before the next dialogue, so
			// no bullets carry over.
			Session.Player.ShowGrazeRadius = false;
			foreach (var enemy in enemies02)
			{
				enemy.Kill();
			}
			
			dodgeText.RemoveSelf();
			dodgeText2.RemoveSelf();

			yield return Wait[2f];

			Session.ForceShowDialogue(tutorial06);
			yield return null;

			//Tutorial on shields
			var shieldButton = new PadButton(InputManager.InputSet["Fire2"].Buttons[0])
			{
				Position = PixelsToMeters(640, 600)
			};
			Session.Scene.TutorialLayer.Add(shieldButton);

			var shieldText = new Text(Fonts.TitleFont, "Shields cost 50 power to place")
			{
				Position = PixelsToMeters(640, 640),
				Scale = new Vector2(0.6f),
				HorizontalAlign = HorizontalAlign.Center,
				VerticalAlign = VerticalAlign.Bottom
			};
			Session.Scene.TutorialLayer.Add(shieldText);

			// A single press of Fire2 is enough, because WaitForActionTrigger latches its
			// completion.
			var shieldCondition = new WaitForActionTrigger(Session.Scene.PlayerIndex.Value, "Fire2");
			yield return shieldCondition;

			shieldButton.RemoveSelf();
			shieldText.RemoveSelf();
			yield return Wait[4f];

			Session.ForceShowDialogue(tutorial07);
			yield return null;
			yield return Wait[2f];
			Session.ForceShowDialogue(tutorial08);
			yield return null;

			//Finish
			if (Options.IsFirstRun)
			{
				//Set flag that they have already run it, but only if it was first run
				Options.IsFirstRun = false;
				Options.Save();
			}

			// Cuts a 60x32 region at (448, 480) from the titles texture, loaded through the game's
			// global content manager.
			var resumeIcon = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>("Textures\\Hud\\titles"))
			{
				SourceRectangle = new Rectangle(448, 480, 60, 32),
				Origin = new Vector2(0, 26),
				Color = Color.LightGray,
				Position = PixelsToMeters(180, 670)
			};
			var resumeButton = new PadButton(Buttons.Back)
			{
				Position = PixelsToMeters(140, 680)
			};
			Session.Scene.TutorialLayer.Add(resumeIcon);
			Session.Scene.TutorialLayer.Add(resumeButton);

			// The glyph shows the Back pad button, while the wait listens for the MenuBack action.
			// The script ends once the prompt is removed.
			var resumeCondition = new WaitForActionTrigger(Session.Scene.PlayerIndex.Value, "MenuBack");
			yield return resumeCondition;

			resumeButton.RemoveSelf();
			resumeIcon.RemoveSelf();
		}
	}
}
