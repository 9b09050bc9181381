/*
 * Plays the end-credits stage, where the player is hidden and scripted characters and effects move
 * over a scrolling sky and hills in front of a stage curtain. The constructor loads textures and
 * bullet definitions, builds the background and stage entities, and creates most characters
 * without adding them to the scene. Script then runs a timed sequence on those fields: characters
 * enter, fire, and leave, the stage zooms out, and the curtain drops. Twenty units in, Script
 * starts Scrawl, which adds the credit lines on its own timer alongside Script. HandleInput lets
 * the player end the stage at any point with the back action.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Input;
using IxteTia.Escapement.Scripting;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
	internal class StageCredits : Stage
	{
		/// <summary>
		/// Shared by Script's yields; each Wait[n] pauses Script by n before its next step.
		/// </summary>
		WaitForSeconds Wait = new WaitForSeconds();
		
		Ellica ellica;
		Archibald archibald;
		Candynce candynce;
		Jeanette jeanette;
		Millicent millicent;
		Batt batt;
		Samantha samantha;
		Greytail greytail;
		TechnoCorgi corgi;
		/// <summary>
		/// Flattened pixels of the sky colour texture; Script's long interpolator picks the
		/// background tint from this array.
		/// </summary>
		Color[] skyColors;

		Entity background;
		Sprite bgSky;
		ScrollingSprite bgHills1;
		ScrollingSprite bgHills2;
		Entity stage;
		Sprite bgStage;
		Sprite bgCurtain;
		
		BulletDefinition candynceBullet;
		BulletDefinition jeanetteBullet;
		BulletDefinition millicentBullet;
		BulletDefinition samanthaBullet;
		BulletDefinition greytailBullet;

		public StageCredits()
		{
			ShowPlayer = false;

			Texture2D skyTex = content.Load<Texture2D>(@"Textures\Backgrounds\sky01");
			Texture2D hillTex = content.Load<Texture2D>(@"Textures\Backgrounds\hills01");
			
			Texture2D skyColorTex = content.Load<Texture2D>(@"Textures\Backgrounds\skycolor");
			skyColors = new Color[skyColorTex.Width * skyColorTex.Height];
			// The array is sized to the full texture, so GetData copies every pixel in row order.
			skyColorTex.GetData<Color>(skyColors);
			
									
			// set up background
			background = Session.Scene.Add(new Entity()
			{
				Color = Color.Black
			});
			// The background entity's Black colour only lasts until Script's interpolator starts
			// overwriting it with sky colours.
			background.Add<Sprite>(bgSky = new Sprite(skyTex, new Vector2(0f, 360f)) { SamplerState = SamplerState.PointClamp });
			Session.Scene.BackgroundLayer.Add(bgSky);
			// Both hill strips share one texture; the 0.4 against 1 multipliers make the back row
			// scroll slower than the front row.
			background.Add<ScrollingSprite>(bgHills1 = new ScrollingSprite(hillTex, new Vector2(0f, 140f))
			{
				Position = Global.PixelsToMeters(0, 300),
				Color = Color.SlateGray,
				Multiplier = 0.4f
			});
			Session.Scene.BackgroundLayer.Add(bgHills1);
			background.Add<ScrollingSprite>(bgHills2 = new ScrollingSprite(hillTex, new Vector2(0f, 140f))
			{
				Position = Global.PixelsToMeters(0, 360),
				Multiplier = 1f
			});
			Session.Scene.BackgroundLayer.Add(bgHills2);
			// Starts the background scrolling leftward; Script later raises this to -0.9.
			SetScroll(background, new Vector2(-0.6f, 0f));

			// set up stage
			stage = Session.Scene.Add(new Entity()
			{
				Position = Global.PixelsToMeters(640, 360),
				Scale = new Vector2(3f)
			});
			// The curtain starts at -610 pixels, well above the stage, and Script's last
			// interpolator lowers it.
			stage.Add<Sprite>(bgCurtain = new Sprite(content.Load<Texture2D>(@"Textures\Backgrounds\curtain"), new Vector2(492f, 0f))
			{
				Position = Global.PixelsToMeters(0, -610),
				SamplerState = SamplerState.PointClamp
			});
			Session.Scene.TutorialLayer.Add(bgCurtain);
			stage.Add<Sprite>(bgStage = new Sprite(content.Load<Texture2D>(@"Textures\Backgrounds\stage"), new Vector2(640f, 360f))
			{				
				SamplerState = SamplerState.PointClamp
			});
			Session.Scene.TutorialLayer.Add(bgStage);

			// Characters are created here but are only added to the scene by Script, each at its
			// cue; the corgi alone is created inside Script.
			ellica = new Ellica(content);
			archibald = new Archibald(content);
			candynce = new Candynce();
			jeanette = new Jeanette();
			millicent = new Millicent(new Vector2(13.5f, 2));
			batt = new Batt(content);
			samantha = new Samantha();
			greytail = new Greytail();
			
			candynceBullet = content.Load<BulletDefinition>(@"Bullets\Stage01\CandynceSpecial02b");
			jeanetteBullet = content.Load<BulletDefinition>(@"Bullets\Stage02\JeanetteSpecial02a");
			millicentBullet = content.Load<BulletDefinition>(@"Bullets\Stage02\MillicentSpecial04a");
			samanthaBullet = content.Load<BulletDefinition>(@"Bullets\Stage03\SamanthaPhase05a");
			greytailBullet = content.Load<BulletDefinition>(@"Bullets\Stage04\GreytailPhase09a");
		}

		public override void HandleInput()
		{
			// PlayerIndex is nullable, and Value throws if no player index is set.
			if (InputManager.IsActionTriggered("MenuBack", Session.Scene.PlayerIndex.Value))
			{
				Session.EndStage();
			}
		}
		
		public override IEnumerator<IInstruction> Script()
		{						
			HudLayer.IsHidden = true;
			AudioManager.PlayCue("EndTheme");
			Session.Scene.FadeIn();
			
			// Maps progress onto the colour array. For example, with 256 colours, a value of 0.5
			// gives index (int)(0.5 * 255) = 127, and 1 gives the last colour. Values outside 0 to
			// 1 would index out of range. At 240 this matches the script's length up to the
			// fade-out.
			background.Add<Interpolator>(new Interpolator(240f, i => background.Color = skyColors[(int)(i.Value * (skyColors.Length - 1))]));

			yield return Wait[10];
			
			ellica.Sprite.SpriteFlipHorizontal = true;
			// Entrances share one pattern: a linear path from x = 14 to a resting spot, started
			// with Path.Next, then the character is added to the scene.
			ellica.Path = new WaypointPath(Ease.Linear, new Vector2(14f, 0), new Vector2(6f, 0));
			ellica.Path.Next(30f);
			ellica.State = CharacterState.Active;
			ellica.Sprite.Play("Idle");
			ellica.Sprite.Color = Color.White;
			Session.Scene.Add(ellica);
			
			yield return Wait[10];
			
			// Scrawl runs alongside this method from here, 20 units in, so credit timings count
			// from this point.
			Session.ScriptManager.Execute(new Script(Scrawl));
			candynce.Path = new WaypointPath(Ease.Linear, new Vector2(14f, -1.5f), new Vector2(7.5f, -1.5f));
			candynce.Path.Next(30f);
			Session.Scene.Add(candynce);
			
			yield return Wait[10];
						
			jeanette.Path = new WaypointPath(Ease.Linear, new Vector2(14f, 0.5f), new Vector2(7f, 0.5f));
			jeanette.Path.Next(30f);
			Session.Scene.Add(jeanette);

			yield return Wait[10];

			samantha.Path = new WaypointPath(Ease.Linear, new Vector2(14f, 1f), new Vector2(9f, 1f));
			samantha.Path.Next(30f);
			Session.Scene.Add(samantha);

			yield return Wait[10];

			candynce.Swing();
			millicent.Path = new WaypointPath(Ease.Linear, new Vector2(14f, 2f), new Vector2(8f, 2f));
			millicent.Path.Next(30f);
			Session.Scene.Add(millicent);

			yield return Wait[10];

			greytail.Path = new WaypointPath(Ease.Linear, new Vector2(14f, 1.5f), new Vector2(8.5f, -1.5f));
			greytail.Path.Next(30f);
			Session.Scene.Add(greytail);

			yield return Wait[10];
			
			// Batt's entrance is started with 1 instead of the 30 used by most others.
			batt.Path = new WaypointPath(Ease.Linear, new Vector2(14f, 0.5f), new Vector2(9.5f, 0));
			batt.Path.Next(1f);
			candynce.Swing();
			Session.Scene.Add(batt);
			
			yield return Wait[1];
			
			batt.Sprite.Play("TongueOut");
			batt.Spin();
			
			yield return Wait[2];

			corgi = new TechnoCorgi();
			corgi.Path = new WaypointPath(Ease.Linear, new Vector2(14f, -2.5f), new Vector2(10f, -2f));
			corgi.Path.Next(15f);
			Session.Scene.Add(corgi);
			
			yield return Wait[6];
					
			archibald.Path = new WaypointPath(Ease.Linear, new Vector2(14f, -0.5f), new Vector2(11f, -0.5f));
			archibald.Path.Next(10f);
			Session.Scene.Add(archibald);
			
			List<Vector2> waypoints = new List<Vector2>()
			{
				new Vector2(13.44f, -1.91f),
				new Vector2(11.51f, -1.87f),
				new Vector2(9.33f, -2.93f),
				new Vector2(7.54f, -1.01f),
				new Vector2(5.17f, -1.64f),
				new Vector2(3.08f, 0.18f),
				new Vector2(0.89f, -0.81f),
				new Vector2(-0.8f, 0.51f)
			};

			// Six enemies follow one shared waypoint list. The second TraversePath argument, i /
			// 2f, is the only difference between them: 0, 0.5, 1.0 … 2.5.
			for (int i = 0; i < 6; i++)
			{
				MajinNekoRed enemy = new MajinNekoRed { Path = new WaypointPath(waypoints) };
				enemy.Spawn();
				Session.Scene.Add(enemy);
				Session.ScriptManager.Execute(new TraversePath(enemy, i / 2f, 2f, true));
			}

			yield return Wait[4];

			jeanette.Sprite.Play("Channel");
			// Jeanette moves out and back, and Wait[4] lets this move play out before the return
			// path replaces it.
			jeanette.Path = new WaypointPath(Ease.QuadEaseOut, new Vector2(7f, 0.5f), new Vector2(10f, 0.75f));
			jeanette.Path.Next(4f);

			yield return Wait[4];

			jeanette.Sprite.Play("Idle");
			jeanette.Path = new WaypointPath(Ease.SineEaseOut, new Vector2(10f, 0.75f), new Vector2(7f, 0.5f));
			jeanette.Path.Next(1.5f);

			yield return Wait[8];

			ellica.Path = new WaypointPath(Ease.QuadEaseOut, new Vector2(6f, 0f), new Vector2(4f, 0f));
			ellica.Path.Next(6f);

			yield return Wait[2];

			ellica.Sprite.SpriteFlipHorizontal = false;
			
			yield return Wait[1];

			ellica.Sprite.Play("Shooting");

			yield return Wait[2];

			// All five bullet patterns are fired in one step, a couple of units after Ellica
			// switches to her Shooting animation.
			BulletManager.Fire(candynceBullet, candynce);
			BulletManager.Fire(jeanetteBullet, jeanette);
			BulletManager.Fire(millicentBullet, millicent);
			BulletManager.Fire(samanthaBullet, samantha);
			BulletManager.Fire(greytailBullet, greytail);

			yield return Wait[1];
			
			ellica.Sprite.Play("Idle");
			// Four full turns over the interpolation. The completion callback sets rotation back
			// to exactly 0, so the sprite does not stay at a large leftover angle.
			ellica.Add<Interpolator>(new Interpolator(2f, i => ellica.Rotation = MathHelper.TwoPi * 4f * i.Value,
				i => ellica.Rotation = 0f));

			ellica.Path = new WaypointPath(Ease.SineEaseOut, new Vector2(4, 0), new Vector2(8, 5));
			ellica.Path.Next(2f);

			yield return Wait[9];

			ellica.Sprite.SpriteFlipHorizontal = true;
			ellica.Path = new WaypointPath(Ease.Linear, new Vector2(8, 5), new Vector2(6, 0f));
			ellica.Path.Next(10f);

			// The longest pause in the sequence. Exits begin after it.
			yield return Wait[60];
			
			SetScroll(background, new Vector2(-0.9f, 0f), 4f, Ease.SineEaseInOut);

			archibald.Path = new WaypointPath(Ease.QuadEaseInOut, new Vector2(11f, -0.5f), new Vector2(14f, -0.5f));
			archibald.Path.Next(20f);

			yield return Wait[5];
			
			batt.Spin();
			batt.Path = new WaypointPath(Ease.QuadEaseInOut, new Vector2(9.5f, 0f), new Vector2(14f, 0.5f));
			batt.Path.Next(5f);
			
			samantha.Path = new WaypointPath(Ease.Linear, new Vector2(9f, 1f), new Vector2(14f, 1f));
			samantha.Path.Next(20f);

			yield return Wait[5];

			millicent.Path = new WaypointPath(Ease.Linear, new Vector2(8f, 2f), new Vector2(14f, 2f));
			millicent.Path.Next(20f);

			yield return Wait[5];

			candynce.Path = new WaypointPath(Ease.Linear, new Vector2(7.5f, -1.5f), new Vector2(14f, -1.5f));
			candynce.Path.Next(30f);

			yield return Wait[5];
			
			jeanette.Path = new WaypointPath(Ease.Linear, new Vector2(7f, 0.5f), new Vector2(14f, 0.75f));
			jeanette.Path.Next(20f);

			yield return Wait[5];

			// Unlike the others, Greytail's last path ends on screen at x = 6.5 rather than
			// leaving at x = 14.
			greytail.Path = new WaypointPath(Ease.Linear, new Vector2(8.5f, -1.5f), new Vector2(6.5f, 0.5f));
			greytail.Path.Next(10f);
			
			yield return Wait[5];
						
			corgi.Despawn();
		
			// Scale eases from 3 down to 1 over 30, shrinking the stage and curtain, which share
			// this entity.
			stage.Add<Interpolator>(new Interpolator(30f, Ease.SineEaseInOut, i => stage.Scale = Vector2.Lerp(new Vector2(3f), new Vector2(1f), i.Value)));
			
			yield return Wait[28];

			// At value 0 this gives -230 - 380 = -610 pixels, the curtain's starting Y. At value 1
			// it gives -230, so the curtain slides down 380 pixels.
			stage.Add<Interpolator>(new Interpolator(10f, Ease.QuadEaseOut, i => bgCurtain.Y = 
					Global.PixelsToMeters(-230) - ((1f - i.Value) * Global.PixelsToMeters(380))));

			yield return Wait[10]; // curtains shut

			// Counting every wait, the fade starts about 238 units into Script, with 15 more
			// before the enumerator finishes.
			Session.Scene.FadeOut();
						
			yield return Wait[15];
		}

		/// <summary>
		/// Adds one EndCredit to the scene at each cue. The waits add up to about 223 units, so
		/// started 20 units into Script, "The End" appears about 240 units in, just after the
		/// fade-out begins.
		/// </summary>
		public IEnumerator<IInstruction> Scrawl()
		{
			// Uses its own instance, not the Wait field, because Script is yielding on that field
			// at the same time.
			WaitForSeconds w = new WaitForSeconds();
			
			yield return w[3];

			Session.Scene.Add(new EndCredit("Cast", ""));
			
			yield return w[2];

			Session.Scene.Add(new EndCredit("", "Ellica Verrine"));

			yield return w[8];

			Session.Scene.Add(new EndCredit("", "Candynce Sky"));

			yield return w[8];

			Session.Scene.Add(new EndCredit("", "Jeanette"));

			yield return w[8];

			Session.Scene.Add(new EndCredit("", "Samantha Clementine"));

			yield return w[8];

			Session.Scene.Add(new EndCredit("", "Millicent Elmsley", "Charles Helena Astor"));

			yield return w[8];

			Session.Scene.Add(new EndCredit("", "Aubrey Silvestris"));

			yield return w[8];

			Session.Scene.Add(new EndCredit("", "Batt"));

			yield return w[8];

			Session.Scene.Add(new EndCredit("", "Archibald"));

			yield return w[8];

			// After the cast list, the gap between credits rises from 8 to 14.
			Session.Scene.Add(new EndCredit("", "So many cats", "And a few corgis"));

			yield return w[14];
			
			Session.Scene.Add(new EndCredit("A game by", "Casey Marlowe"));

			yield return w[14];

			Session.Scene.Add(new EndCredit("Written by", "Robin Hale"));

			yield return w[14];

			Session.Scene.Add(new EndCredit("Music by", "Dana Whitfield"));

			yield return w[14];

			Session.Scene.Add(new EndCredit("Testing", "Terry Lindqvist", "Jordan Pike", "Morgan Reyes"));

			yield return w[14];
					
			Session.Scene.Add(new EndCredit("Thanks to", "The XBLIG Community", "Avery Collins", "dinpattern.com", "The League of Movable Type"));
			
			yield return w[8];
			
			Session.Scene.Add(new EndCredit("Dana thanks", "Elena, Thomas & Nora"));
			
			yield return w[8];

			Session.Scene.Add(new EndCredit("Robin thanks", "Harper Quinn", "Mi Hermano", "The Brass Kite Crew"));
			
			yield return w[14];

			Session.Scene.Add(new EndCredit("Soundtrack available at", "danawhitfield.example"));

			// The longest gap in the roll, 41, before the closing lines.
			yield return w[41];
			
			// The last credits set their own Position; the earlier ones do not.
			Session.Scene.Add(new EndCredit("And thanks to", "YOU", "For playing") { Position = Global.PixelsToMeters(320, 50) });
		
			yield return w[10];
		
			Session.Scene.Add(new EndCredit("", "The End") { Position = Global.PixelsToMeters(320, 0) });

			yield return w[1];

			// Each dot line keeps the same width and moves the dot across, adding a frame about
			// every 0.8 until the question mark appears.
			Session.Scene.Add(new EndCredit("", "", ".      ") { Position = Global.PixelsToMeters(320, 0) });

			yield return w[0.8f];

			Session.Scene.Add(new EndCredit("", "", "  .    ") { Position = Global.PixelsToMeters(320, 0) });

			yield return w[0.8f];

			Session.Scene.Add(new EndCredit("", "", "    .  ") { Position = Global.PixelsToMeters(320, 0) });

			yield return w[0.8f];

			Session.Scene.Add(new EndCredit("", "", "      ?") { Position = Global.PixelsToMeters(320, 0) });
		}
	}
}
