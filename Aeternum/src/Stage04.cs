/*
 * Stage04 builds one stage of the game and scripts its enemy waves and a twelve-phase boss fight
 * with Greytail. The constructor loads every texture, dialogue and bullet definition up front,
 * places the background sprites and hands them to the scene's layers. Script is a coroutine that
 * the stage runner steps through: it returns wait instructions (timed waits, boss-aware waits and
 * path waits) between its actions. Each boss phase repeats the same steps: end the previous phase,
 * set the new one, glide Greytail to a start point with NoClip on, then loop until
 * IsPhaseComplete.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Game;
using IxteTia.Escapement.Scripting;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum {
	
	/// <summary>
	/// A Stage whose work happens in two steps: resources are loaded and placed when the object is
	/// built, and Script is run afterwards.
	/// </summary>
	class Stage04 : Stage {

		// === Constants ===

		private const int catHealth = 10;
		/// <summary>
		/// Health values passed to Session.AddEnemy for the minion waves and the two mid-stage
		/// white cats. The boss gets its per-phase values from SetBossPhase instead.
		/// </summary>
		private const int blueCatHealth = 30;
		private const int largeCatHealth = 600;
		private const int corgiHealth = 1000;

		// === Fields ===

		private WaitForSeconds Wait;
		/// <summary>
		/// Both helpers are used through indexers, as Wait[seconds] and BossWait[greytail,
		/// seconds], to build the instruction that Script yields.
		/// </summary>
		private BossPhaseWait BossWait;

		// === Stage-specific members ===

		private Greytail greytail;
		
		/// <summary>
		/// Parent entity for the stage scenery. Its Color is animated from DarkSlateBlue to White
		/// at the start of the battle, and the wave, moon and curtain interpolators are attached to
		/// it.
		/// </summary>
		private Entity background;

		/// <summary>
		/// Each scenery sprite is kept in a field so that interpolator delegates can move it after
		/// construction. All seven are also registered with Session.Scene.BackgroundLayer.
		/// </summary>
		private Sprite bgSky;
		private Sprite bgShip;
		private Sprite bgWaves1;
		private Sprite bgWaves2;
		private Sprite bgMoon;
		private Sprite bgStage;
		private Sprite bgCurtain;

		/// <summary>
		/// Transition texture passed to Session.StartBossBattle when Greytail appears.
		/// </summary>
		private Texture2D greytailSwipe;
		/// <summary>
		/// Second parent entity for the boss backdrop. It stays out of the scene until the battle
		/// starts, and it hosts the interpolators that drive BossBgComposite.Amount.
		/// </summary>
		private Entity greytailBackground;
		private Sprite greytailBG;
		private ScrollingSprite greytailOverlay1;
		private ScrollingSprite greytailOverlay2;

		// Dialogues

		private Dialogue dialogueStage04Begin;
		/// <summary>
		/// The lose dialogue goes to BeginBoss, while the meet and win dialogues are shown directly
		/// by Script.
		/// </summary>
		private Dialogue dialogueGreytailMeet;
		private Dialogue dialogueGreytailWin;
		private Dialogue dialogueGreytailLose;

		// Bullets

		#region Bullets

		private BulletDefinition minionCat07;
		/// <summary>
		/// Bullet patterns for the minion waves: 07 for red cats, 08 for white cats, 09 for blue
		/// cats. corgi02 is loaded like the others.
		/// </summary>
		private BulletDefinition minionCat08;
		private BulletDefinition minionCat09;
		private BulletDefinition corgi02;

		/// <summary>
		/// Boss patterns, named by phase number and a letter for each pattern used within that
		/// phase.
		/// </summary>
		private BulletDefinition greytailPhase01;
		private BulletDefinition greytailPhase02a;
		private BulletDefinition greytailPhase03a;
		private BulletDefinition greytailPhase03b;
		private BulletDefinition greytailPhase04a;
		private BulletDefinition greytailPhase05b;
		private BulletDefinition greytailPhase06c;
		private BulletDefinition greytailPhase07a;
		private BulletDefinition greytailPhase07b;
		private BulletDefinition greytailPhase08a;
		private BulletDefinition greytailPhase08b;
		private BulletDefinition greytailPhase09a;
		private BulletDefinition greytailPhase10a;
		private BulletDefinition greytailPhase10b;
		private BulletDefinition greytailPhase11a;
		private BulletDefinition greytailPhase11b;
		private BulletDefinition greytailPhase12a;
		private BulletDefinition greytailPhase12b;
		private BulletDefinition greytailPhase12c;

		#endregion

		// === Initialization and Finalization ===
		
		public Stage04() {
			// Music is stopped while loading. Script starts the stage cue once it runs.
			AudioManager.StopMusic();

			// One wait helper of each kind is reused for every yield in Script.
			Wait = new WaitForSeconds();
			BossWait = new BossPhaseWait();

			#region Load Resources

			// Background

			background = new Entity { Color = Color.DarkSlateBlue };

			// Sky sprite
			
			background.Add(
				bgSky = new Sprite(
					content.Load<Texture2D>("Textures\\Backgrounds\\cardboard-sky"),
					new Vector2(0, 180)
				) {
					Scale = new Vector2(2),
					SamplerState = SamplerState.PointClamp
				}
			);

			// Moon sprite

			background.Add(
				bgMoon = new Sprite(
					content.Load<Texture2D>("Textures\\Backgrounds\\cardboard-moon"), 
					new Vector2(64, 0)
				) {
					Position = Global.PixelsToMeters(420, -220),
					Scale = new Vector2(2),
					SamplerState = SamplerState.PointClamp
				}
			);
				
			// Ship sprite
			
			background.Add(
				bgShip = new Sprite(
					content.Load<Texture2D>("Textures\\Backgrounds\\cardboard-ship")
				) {
					Position = Global.PixelsToMeters(640, -100), 
					Scale = new Vector2(2),
					SamplerState = SamplerState.PointClamp
				}
			);

			// Wave sprites

			background.Add(
				bgWaves1 = new Sprite(
					content.Load<Texture2D>("Textures\\Backgrounds\\cardboard-waves"),
					new Vector2(0)
				) {
					Position = Global.PixelsToMeters(-20, 150),
					SourceRectangle = new Rectangle(0, 0, 1280, 128),
					SamplerState = SamplerState.PointWrap
				}
			);
			// Both wave sprites use the same texture and a 1280x128 source rectangle with
			// PointWrap. They differ only in base position (-20,150 versus 10,110 pixels) and in
			// animation phase.
			background.Add(
				bgWaves2 = new Sprite(
					content.Load<Texture2D>("Textures\\Backgrounds\\cardboard-waves"),
					new Vector2(0)
				) {
					Position = Global.PixelsToMeters(10, 110),
					SourceRectangle = new Rectangle(0, 0, 1280, 128),
					SamplerState = SamplerState.PointWrap
				}
			);

			// Curtain

			background.Add(
				bgCurtain = new Sprite(
					content.Load<Texture2D>("Textures\\Backgrounds\\curtain"),
					new Vector2(492, 0)
				) {
					Position = Global.PixelsToMeters(640, -230)
				}
			);
			
			// Stage train

			background.Add(
				bgStage = new Sprite(
					content.Load<Texture2D>("Textures\\Backgrounds\\stage"),
					new Vector2(0, 360)
				)
			);

			// Some animations

			background.Add(
				new Interpolator(
					4, InterpolatorMode.BackAndForth,
					delegate (Interpolator i) {
						// Move the waves

						float v = Easing.Transform(Ease.QuadInOut, i.Value);

						// The eased value v drives a 10-pixel circle around the wave's base point.
						// For example, v = 0.25 gives sin = 1 and cos = 0, so waves 1 sits at
						// (-10, 150). The int casts truncate, so positions move in whole pixels.
						bgWaves1.Position = Global.PixelsToMeters(
							    (int)(-20 + Math.Sin(v * MathHelper.Pi * 2) * 10),
							    (int)(150 + Math.Cos(v * MathHelper.Pi * 2) * 10)
						   );
						   // Same circle as wave 1, shifted by PiOver4 so that the two layers
						   // never line up.
						   bgWaves2.Position = Global.PixelsToMeters(
							    (int)(10 + Math.Sin(v * MathHelper.Pi * 2 + MathHelper.PiOver4) * 10),
							    (int)(110 + Math.Cos(v * MathHelper.Pi * 2 + MathHelper.PiOver4) * 10)
						   );
						   // The moon swings by at most ±Pi/32 radians. It uses the raw i.Value
						   // rather than the eased v, so its motion is not eased.
						   bgMoon.Rotation = (float)Math.Sin(i.Value * MathHelper.Pi * 2) * MathHelper.Pi / 32;
					}
				)
			);
			   
			// Adding the entity to the scene lets its interpolator run. The sprites are separately
			// registered with the background layer below.
			Session.Scene.Add(background);
			
			// Background layers

			Session.Scene.BackgroundLayer.Add(bgSky);
			// Waves 2 is registered before waves 1, the reverse of their construction order. The
			// curtain and stage sprites are added last.
			Session.Scene.BackgroundLayer.Add(bgShip);
			Session.Scene.BackgroundLayer.Add(bgMoon);
			Session.Scene.BackgroundLayer.Add(bgWaves2);
			Session.Scene.BackgroundLayer.Add(bgWaves1);
			Session.Scene.BackgroundLayer.Add(bgCurtain);
			Session.Scene.BackgroundLayer.Add(bgStage);

			// Boss

			greytail = new Greytail();

			// The boss object and its swipe texture are prepared now but not used until the battle
			// section of Script.
			greytailSwipe = content.Load<Texture2D>("Textures\\Transitions\\mosaicswipe");
			
			// Greytail background
			
			greytailBackground = new Entity();

			// The boss backdrop and two overlays are built here but only added to the scene and
			// OverlayLayer right before StartBossBattle.
			greytailBackground.Add(
				greytailBG = new Sprite(
					content.Load<Texture2D>("Textures\\Backgrounds\\greytail"),
					new Vector2(0, 180)
				) {
					Scale = new Vector2(2)
				}
			);

			// A darkened fishbone layer scrolling left at 0.25 on X, with LinearWrap so that the
			// scrolled texture repeats.
			greytailBackground.Add(
				greytailOverlay1 = new ScrollingSprite(
					content.Load<Texture2D>("Textures\\Backgrounds\\fishbones"),
					new Vector2(0, 360)
				) {
					Color = Color.Black * 0.85f,
					SourceRectangle = new Rectangle(0, 0, 1280, 720),
					SamplerState = SamplerState.LinearWrap,
					ScrollRate = new Vector2(-0.25f, 0)
				}
			);
			// A mirror of overlay 1, offset by 1280 by 128 pixels and flipped horizontally. It
			// scrolls the same way, which gives a second, shifted layer.
			greytailBackground.Add(
				greytailOverlay2 = new ScrollingSprite(
					content.Load<Texture2D>("Textures\\Backgrounds\\fishbones"),
					new Vector2(0, 360)
				) {
					Position = Global.PixelsToMeters(1280, 128),
					FlipHorizontal = true,
					Color = Color.Black * 0.85f,
					SourceRectangle = new Rectangle(0, 0, 1280, 720),
					SamplerState = SamplerState.LinearWrap,
					ScrollRate = new Vector2(-0.25f, 0)
				}
			);

			// Dialogue

			dialogueStage04Begin = content.Load<Dialogue>("Dialogues\\stage04-begin");
			// The four dialogues are loaded eagerly so that Script never loads content mid-stage.
			dialogueGreytailMeet = content.Load<Dialogue>("Dialogues\\stage04-greytail-meet");
			dialogueGreytailWin = content.Load<Dialogue>("Dialogues\\stage04-greytail-win");
			dialogueGreytailLose = content.Load<Dialogue>("Dialogues\\stage04-greytail-lose");

			// Bullets

			minionCat07 = content.Load<BulletDefinition>("Bullets\\Stage04\\MinionCat07");
			// The paths must match the content layout under Bullets\Stage04. A missing asset fails
			// here in the constructor, not during play.
			minionCat08 = content.Load<BulletDefinition>("Bullets\\Stage04\\MinionCat08");
			minionCat09 = content.Load<BulletDefinition>("Bullets\\Stage04\\MinionCat09");
			corgi02 = content.Load<BulletDefinition>("Bullets\\Stage04\\Corgi02");

			// Phase 03b is loaded after 04a, out of the order in which the fields are declared.
			// Order does not matter because each load is independent.
			greytailPhase01 = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase01");
			greytailPhase02a = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase02a");
			greytailPhase03a = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase03a");
			greytailPhase04a = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase04a");
			greytailPhase03b = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase03b");
			greytailPhase05b = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase05b");
			greytailPhase06c = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase06c");
			greytailPhase07a = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase07a");
			greytailPhase07b = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase07b");
			greytailPhase08a = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase08a");
			greytailPhase08b = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase08b");
			greytailPhase09a = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase09a");
			greytailPhase10a = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase10a");
			greytailPhase10b = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase10b");
			greytailPhase11a = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase11a");
			greytailPhase11b = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase11b");
			greytailPhase12a = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase12a");
			greytailPhase12b = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase12b");
			greytailPhase12c = content.Load<BulletDefinition>("Bullets\\Stage04\\GreytailPhase12c");

			// Memory management
			
			GC.Collect();

			#endregion
		}

		// === Script Presentation ===

		public override IEnumerator<IInstruction> Script() {
			// The stage music starts and the scene fades in, followed by four seconds of wait
			// before the opening dialogue.
			AudioManager.PlayCue("Stage04");
			Session.Scene.FadeIn();

			// Each yielded instruction suspends Script until the runner decides it is finished.
			// Plain waits use Wait[seconds].
			yield return Wait[4];

			// === Introduction ===

			Session.ShowDialogue(dialogueStage04Begin);
			
			// A single null yield follows every ShowDialogue call in this script.
			yield return null;

			// The HUD stage number is set after the opening dialogue.
			HudLayer.SetStage(04);
			
			// The first red-cat path zigzags between x = 12 and x = 10 while stepping from y = -5
			// to y = 5.
			yield return Wait[4];
			
			// Nyanvaders
			
			Vector2[] pathA = {
				new Vector2(12, -5),
				new Vector2(10, -3),
				new Vector2(12, -1),
				new Vector2(10, 1),
				new Vector2(12, 3),
				new Vector2(10, 5)
			};
			// Vector2 is a struct, so CopyTo copies the values. Raising X by 0.7 in the copy
			// leaves pathA unchanged; for example, (12,-5) becomes (12.7,-5).
			Vector2[] pathAShifted = new Vector2[pathA.Length];

			pathA.CopyTo(pathAShifted, 0);
			// All cats on one side share the same path array instance.
			for (int i = 0; i < pathAShifted.Length; ++i) pathAShifted[i].X += 0.7f;
			
			// Ten pairs give twenty red cats. The second Behavior5 argument grows by a third per
			// pair: i = 0 gives 0.5, i = 3 gives 1.5 and i = 9 gives 3.5. i/3f is float division,
			// so the steps are not truncated.
			for (int i = 0; i < 10; ++i) {
				// Both cats of a pair get the same value, so they act together on their offset
				// paths.
				var cat = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.ExpoOut, pathA));

				// Behavior5 runs as its own script beside this coroutine, so the loop does not
				// wait for it.
				Session.ScriptManager.Execute(new Behavior5(cat, 0.5f + i / 3f, 0.9f, 0, minionCat07));

				// The partner cat uses the path shifted 0.7 to the right.
				var cat2 = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.ExpoOut, pathAShifted));

				// Behavior5 is started with the same arguments as the first cat of the pair.
				Session.ScriptManager.Execute(new Behavior5(cat2, 0.5f + i / 3f, 0.9f, 0, minionCat07));
			}
			
			// The white cat enters from x = -1, crosses to x = 10 and finishes at (8, -4).
			var whiteCatA = Session.AddEnemy<MajinNekoWhite>(largeCatHealth, new WaypointPath(Ease.ExpoOut, new[] {
				new Vector2(-1, 3),
				new Vector2(1, 3),
				new Vector2(10, 2),
				new Vector2(10, -2),
				new Vector2(8, -4)
			}));

			// The fifth Behavior4 argument falls as Session.Rank rises: Rank 0 gives 0.10 and Rank
			// 1 gives 0.03.
			Session.ScriptManager.Execute(new Behavior4(whiteCatA, 2, 2.3f, 0.2f, 0.03f + (1 - Session.Rank) * 0.07f, minionCat08));
			
			// Sixteen blue cats follow, each visiting one of the hand-placed points below.
			yield return Wait[3];
			
			// Blue Cats
			
			List<Vector2> positions = new List<Vector2> {
				new Vector2(9.26f, 0.09f),
				new Vector2(9.89f, -0.33f),
				new Vector2(10.01f, 0.38f),
				new Vector2(10.51f, 0.82f),
				new Vector2(10.66f, 0.23f),
				new Vector2(10.43f, -0.46f),
				new Vector2(10.72f, -1.22f),
				new Vector2(11.11f, -0.84f),
				new Vector2(10.99f, -0.05f),
				new Vector2(11.53f, 0.53f),
				new Vector2(11.21f, 1.07f),
				new Vector2(11.11f, 1.31f),
				new Vector2(11.75f, 0.93f),
				new Vector2(11.75f, 0.08f),
				new Vector2(11.76f, -0.53f),
				new Vector2(11.82f, -1.11f)
			}; 

			// Each blue cat enters from x = 14 at 1.5 times its node's Y, pauses at the node, and
			// leaves back to x = 14 at the node's own Y. For example, node (9.26, 0.09) starts at
			// (14, 0.135).
			foreach (var node in positions) {
				// Each blue cat is given blueCatHealth and a CubicInOut path through its entry
				// point, its node and its exit point.
				var blueCat = Session.AddEnemy<MajinNekoBlue>(blueCatHealth, new WaypointPath(Ease.CubicInOut, new[] {
					new Vector2(14, node.Y * 1.5f),
					node,
					new Vector2(14, node.Y)
				}));
				       
				// IndexOf returns the first matching element. All sixteen points are distinct, so
				// the values run from 0 for the first node to 3.0 for the last.
				Session.ScriptManager.Execute(new Behavior5(blueCat, positions.IndexOf(node) * 0.2f, 1.5f, 0, minionCat09));
			}      

			// The second red-cat wave follows after a six-second wait.
			yield return Wait[6];
			
			// Nyanvaders II

			Vector2[] pathB = {
				new Vector2(12, 5),
				new Vector2(10, 3),
				new Vector2(12, 1),
				new Vector2(10, -1),
				new Vector2(12, -3),
				new Vector2(10, -5)
			};
			// pathB is pathA mirrored in Y, so this wave sweeps from top to bottom. The shifted
			// copy works the same way as before.
			Vector2[] pathBShifted = new Vector2[pathB.Length];

			pathB.CopyTo(pathBShifted, 0);
			for (int i = 0; i < pathBShifted.Length; ++i) pathBShifted[i].X += 0.7f;
			
			// The same ten pairs and Behavior5 values as the first wave.
			for (int i = 0; i < 10; ++i) {
				// Each cat of the pair is given catHealth and an ExpoOut path.
				var cat = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.ExpoOut, pathB));

				// The value passed to Behavior5 matches the first wave's, 0.5 plus a third per
				// pair.
				Session.ScriptManager.Execute(new Behavior5(cat, 0.5f + i / 3f, 0.9f, 0, minionCat07));

				// The partner cat again takes the copy shifted 0.7 to the right.
				var cat2 = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.ExpoOut, pathBShifted));

				// Started with the same arguments as its partner.
				Session.ScriptManager.Execute(new Behavior5(cat2, 0.5f + i / 3f, 0.9f, 0, minionCat07));
			}
			
			// The second white cat mirrors the first: it enters at y = -3 and ends at (8, 4).
			var whiteCatB = Session.AddEnemy<MajinNekoWhite>(largeCatHealth, new WaypointPath(Ease.ExpoOut, new[] {
				new Vector2(-1, -3),
				new Vector2(1, -3),
				new Vector2(10, -2),
				new Vector2(10, 2),
				new Vector2(8, 4)
			}));

			// Same Rank-scaled value as for the first white cat.
			Session.ScriptManager.Execute(new Behavior4(whiteCatB, 2, 2.3f, 0.2f, 0.03f + (1 - Session.Rank) * 0.07f, minionCat08));
			
			// After three seconds the lead-up to the boss begins.
			yield return Wait[3];

			// === Battle ===

			background.Add(new Interpolator(8, Ease.CubicInOut, delegate(Interpolator i) {
				// Over eight seconds the background tint goes from DarkSlateBlue to White. The
				// completion delegate sets exactly White, so the last eased step cannot leave it
				// short.
				background.Color = Color.Lerp(Color.DarkSlateBlue, Color.White, i.Value);
			}, delegate(Interpolator i) {
				// The completion delegate sets the final color.
				background.Color = Color.White;
			}));
			
			// Ten seconds cover the eight-second tint change plus a pause.
			yield return Wait[10];

			// Enemy bullets still in flight from the minion waves are cleared before the boss
			// appears.
			BulletManager.Clear(Owner.Enemy, false);

			// Adding the boss backdrop entity lets its scrolling overlays update. The three
			// sprites are put on OverlayLayer.
			Session.Scene.Add(greytailBackground);
			Session.Scene.OverlayLayer.Add(greytailBG);
			Session.Scene.OverlayLayer.Add(greytailOverlay1);
			Session.Scene.OverlayLayer.Add(greytailOverlay2);
			
			// SetBossDummy follows StartBossBattle here and again before the win dialogue, the two
			// stretches where Greytail is on screen outside a fight phase.
			Session.StartBossBattle(greytail, greytailSwipe);
			Session.SetBossDummy();
			// Greytail enters nearly black and is faded to full color after it arrives.
			greytail.Sprite.Color = new Color(0.1f, 0.1f, 0.1f);

			// The entry glide runs from (14,-1) to (10,0).
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] { 
				new Vector2(14, -1),
				new Vector2(10, 0)
			});
			// Next(4) plays the glide over four seconds, matching the Wait[4] that follows.
			greytail.Path.Next(4);
			
			// Wait for the glide to finish.
			yield return Wait[4];
			
			// Two-second fade from the dark tint to White. The completion delegate sets exactly
			// White.
			greytail.Add(new Interpolator(2, delegate(Interpolator i) {
				greytail.Sprite.Color = Color.Lerp(new Color(0.1f, 0.1f, 0.1f), Color.White, i.Value);
			}, delegate(Interpolator i) {
				// Final color on completion.
				greytail.Sprite.Color = Color.White;
			}));

			// Pause before the meeting dialogue.
			yield return Wait[3];

			// Show the meeting dialogue.
			Session.ShowDialogue(dialogueGreytailMeet);

			// Null yield after the dialogue, as before.
			yield return null;

			// First Phase

			Session.EndBossPhase(false);
			
			// BeginBoss gets the lose dialogue, and the fight music starts at the same time.
			Session.BeginBoss("Greytail the Wicked", dialogueGreytailLose);

			// Switch to the boss music cue.
			AudioManager.PlayCue("Stage04Boss");
			
			// Declared once and reassigned at the start of each phase as that phase's start point.
			Vector2 position;
			
			position = new Vector2(9, 0);
			
			// SetBossPhase takes different arguments in each phase. Phases whose loops use extra
			// patterns pass true as the third argument. The final phase uses 9001 and 90.
			Session.SetBossPhase(900, 30, false);

			// NoClip is turned on only while Greytail glides to the start point, and turned back
			// off before any firing starts.
			greytail.NoClip = true;
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
				greytail.Position, 
				position 
			});
			// A two-second glide from wherever the last phase left Greytail.
			greytail.Path.Next(2);

			// WaitForPath resumes once Greytail's path has finished.
			yield return new WaitForPath(greytail);
			
			// The autofire interval grows as Session.Rank falls: 0.2 at Rank 1 and 0.3 at Rank 0.
			greytail.NoClip = false;
			greytail.SetAutoFire(0.2f + (1 - Session.Rank) * 0.1f, greytailPhase01, false);
			
			// The loop alternates 3 s of fire with 3 s of rest. IsPhaseComplete is checked after
			// every wait, so the loop ends at the first wait after which the phase is done.
			while (true) {
				greytail.PlayAutoFire();

				// BossWait is tied to greytail, unlike the plain Wait used outside the fight.
				yield return BossWait[greytail, 3];

				// IsPhaseComplete is checked after every BossWait.
				if (greytail.IsPhaseComplete) break;

				// Firing pauses during the rest half of the cycle.
				greytail.PauseAutoFire();
			
				// Wait out the rest half.
				yield return BossWait[greytail, 3];

				// Check again before the loop repeats.
				if (greytail.IsPhaseComplete) break;
			}

			// Second Phase
			
			Session.EndBossPhase();

			// Same start point as phase 1.
			position = new Vector2(9, 0);
			
			// Second phase set-up.
			Session.SetBossPhase(2000, 30, false);

			// NoClip stays on only while Greytail glides to the start point.
			greytail.NoClip = true;
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
				greytail.Position, 
				position 
			});
			// Two-second glide.
			greytail.Path.Next(2);

			// Wait for the glide to finish.
			yield return new WaitForPath(greytail);

			greytail.NoClip = false;
			// The random walk stays inside x 8–11 and y -2.2–2.2. Each Next(1.5) below moves it to
			// a new point over 1.5 s.
			greytail.Path = new RandomWalkPath(greytail.Position, new Vector2(8, -2.2f), new Vector2(11, 2.2f), 0.6f, Ease.Linear);
			// The interval here is 0.1 at Rank 1 and 0.3 at Rank 0.
			greytail.SetAutoFire(0.1f + (1 - Session.Rank) * 0.2f, greytailPhase02a, false);
				
			// Each loop runs move, fire and rest, for 4 s in total.
			while (true) {
				// Pick the next point of the random walk.
				greytail.Path.Next(1.5f);
				
				// Wait while Greytail moves.
				yield return BossWait[greytail, 1.5f];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;

				// Start firing.
				greytail.PlayAutoFire();

				// Wait while firing.
				yield return BossWait[greytail, 1.5f];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;

				// Stop firing.
				greytail.PauseAutoFire();

				// One-second rest.
				yield return BossWait[greytail, 1];

				// Check before the loop repeats.
				if (greytail.IsPhaseComplete) break;
			}
			
			// Third Phase
			
			Session.EndBossPhase();
			
			// Raises BossBgComposite.Amount over four seconds with ExpoOut. The fourth and ninth
			// phases reset it to 0, and the seventh and tenth raise it again.
			greytailBackground.Add(new Interpolator(4, Ease.ExpoOut, delegate(Interpolator i) {
				Session.Scene.BossBgComposite.Amount = i.Value;
			}));
			
			// Same start point as before.
			position = new Vector2(9,0);

			// Third phase set-up, with true as the third argument.
			Session.SetBossPhase(4000, 35, true);

			// NoClip stays on only while Greytail glides to the start point.
			greytail.NoClip = true;
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
				greytail.Position, 
				position 
			});
			// Two-second glide.
			greytail.Path.Next(2);

			// Wait for the glide to finish.
			yield return new WaitForPath(greytail);
			
			greytail.NoClip = false;
			// Greytail now tracks the player vertically within -2 to 2 at x = 10.
			greytail.Path = new FollowPathVertical(greytail.Position, Session.Player, 10, -2, 2, Ease.BackOut);
			// Gun autofire is set up separately from the main autofire and is played and paused
			// around the aim animation.
			greytail.SetGunAutoFire(0.2f, greytailPhase03b, false);

			// Each cycle runs track, single volley with aim, then gun burst.
			while (true) {
				// Follow the player for two seconds.
				greytail.Path.Next(2);
				
				// Wait while Greytail moves.
				yield return BossWait[greytail, 2];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;
				
				// A single volley of 03a is fired by BulletManager, separate from either autofire.
				BulletManager.Fire(greytailPhase03a, greytail);

				// Play the aim animation.
				greytail.Sprite.Play("Aim");
			
				// One-second aim pause.
				yield return BossWait[greytail, 1];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;

				// Start the gun burst.
				greytail.PlayGunAutoFire();
			
				// Two seconds of gun fire.
				yield return BossWait[greytail, 2];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;
				
				// Stop the gun burst.
				greytail.PauseGunAutoFire();
			}
			
			// The loop can break while the gun is playing, so the gun setup is cleared after the
			// loop as well as paused inside it.
			greytail.ClearGunAutoFire();

			// Fourth Phase

			Session.EndBossPhase(4, true);

			// Camera quake at the start of the phase.
			Session.Scene.MainCamera.SetQuake(8, 5);
			// The composite from phase 3 is cut to 0 at once, not faded.
			Session.Scene.BossBgComposite.Amount = 0;

			// Over twelve seconds the curtain rises from -230 pixels to -610 pixels (-230 minus
			// 380), the sum being taken in meters.
			background.Add(new Interpolator(12, Ease.Linear, delegate(Interpolator i) {
				bgCurtain.Y = Global.PixelsToMeters(-230) - i.Value * Global.PixelsToMeters(380);
			}));
			
			// Same start point as before.
			position = new Vector2(9,0);

			// Fourth phase set-up.
			Session.SetBossPhase(2000, 35, false);

			// NoClip stays on only while Greytail glides to the start point.
			greytail.NoClip = true;
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
				greytail.Position, 
				position 
			});
			// Two-second glide.
			greytail.Path.Next(2);

			// A fixed four-second wait is used here instead of WaitForPath, which covers the
			// two-second glide.
			yield return Wait[4];
			
			// NoClip is turned off once the wait ends.
			greytail.NoClip = false;
			// From here the autofire calls pass true as the third argument, whereas the first
			// three phases passed false.
			greytail.SetAutoFire(1.5f, greytailPhase04a, true);

			// Autofire does all the work, so the loop only polls for completion every two seconds.
			while (true) {
				// Two-second boss wait.
				yield return BossWait[greytail, 2];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;
			}

			// Fifth Phase

			Session.EndBossPhase();

			// Same start point as before.
			position = new Vector2(9, 0);

			// Fifth phase set-up.
			Session.SetBossPhase(2000, 40, false);

			// NoClip stays on only while Greytail glides to the start point.
			greytail.NoClip = true;
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
				greytail.Position, 
				position 
			});
			// Two-second glide.
			greytail.Path.Next(2);

			// Wait for the glide to finish.
			yield return new WaitForPath(greytail);

			// NoClip is turned off once the glide ends.
			greytail.NoClip = false;
			// The same pattern as phase 4 at a shorter interval, 1.25 instead of 1.5.
			greytail.SetAutoFire(1.25f, greytailPhase04a, true);
			// A tighter random walk than in phase 2: x 9–11 and y -1.5–1.5.
			greytail.Path = new RandomWalkPath(greytail.Position, new Vector2(9, -1.5f), new Vector2(11, 1.5f), 0.5f, Ease.CubicInOut);

			// Each cycle is a two-second move followed by a single 05b volley and a two-second
			// pause.
			while (true) {
				// Pick the next point of the random walk.
				greytail.Path.Next(2);
				
				// Wait while Greytail moves.
				yield return BossWait[greytail, 2];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;

				// Fire a single 05b volley.
				BulletManager.Fire(greytailPhase05b, greytail);

				// Two-second pause.
				yield return BossWait[greytail, 2];

				// Check before the loop repeats.
				if (greytail.IsPhaseComplete) break;
			}

			// Sixth Phase
			
			Session.EndBossPhase();

			// Same start point as before.
			position = new Vector2(9, 0);
			
			// Sixth phase set-up.
			Session.SetBossPhase(2000, 45, false);

			// NoClip stays on only while Greytail glides to the start point.
			greytail.NoClip = true;
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
				greytail.Position, 
				position 
			});
			// Two-second glide.
			greytail.Path.Next(2);

			// Wait for the glide to finish.
			yield return new WaitForPath(greytail);
			
			// NoClip is turned off once the glide ends.
			greytail.NoClip = false;
			// The 04a interval shrinks again, to 1.15.
			greytail.SetAutoFire(1.15f, greytailPhase04a, true);
			// Same random walk box as in phase 5.
			greytail.Path = new RandomWalkPath(greytail.Position, new Vector2(9, -1.5f), new Vector2(11, 1.5f), 0.5f, Ease.CubicInOut);
			// The gun burst in this phase uses 06c.
			greytail.SetGunAutoFire(0.5f, greytailPhase06c, false);

			// Combines the phase 5 volley with the phase 3 aim-and-gun sequence. One cycle lasts
			// 5.6 s.
			while (true) {
				// Pick the next point of the random walk.
				greytail.Path.Next(2);
				
				// Wait while Greytail moves.
				yield return BossWait[greytail, 2];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;
				
				// Fire a single 05b volley.
				BulletManager.Fire(greytailPhase05b, greytail);

				// One-second pause.
				yield return BossWait[greytail, 1];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;

				// Play the aim animation.
				greytail.Sprite.Play("Aim");
			
				// One-second aim pause.
				yield return BossWait[greytail, 1];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;

				// Start the gun burst.
				greytail.PlayGunAutoFire();
			
				// 1.6 seconds of gun fire.
				yield return BossWait[greytail, 1.6f];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;
				
				// Stop the gun burst.
				greytail.PauseGunAutoFire();
			}
			
			// Clear the gun setup after the loop.
			greytail.ClearGunAutoFire();
			
			// Seventh Phase

			Session.EndBossPhase();
			
			// The boss backdrop composite fades back in for this phase.
			greytailBackground.Add(new Interpolator(4, Ease.ExpoOut, delegate(Interpolator i) {
				Session.Scene.BossBgComposite.Amount = i.Value;
			}));
			
			// Same start point as before.
			position = new Vector2(9, 0);
			
			// Seventh phase set-up.
			Session.SetBossPhase(4000, 35, true);

			// NoClip stays on only while Greytail glides to the start point.
			greytail.NoClip = true;
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
				greytail.Position,
				position
			});
			// Two-second glide.
			greytail.Path.Next(2);

			// Wait for the glide to finish.
			yield return new WaitForPath(greytail);
			
			// NoClip is turned off once the glide ends.
			greytail.NoClip = false;
			
			// Keeps the spawned spheres so that they can be removed when the phase ends.
			List<Enemy> spheres = new List<Enemy>(10);

			// The six Y offsets leave a gap between -1.05 and 1.05.
			List<float> offsets = new List<float> {
				-3,
				-2,
				-1.05f,
				1.05f,
				2,
				3
			};
			
			// Each sphere has health 1, sits at x = 12.9 and starts with its bullet direction at
			// Pi.
			for (int i = 0; i < offsets.Count; ++i) {
				// Spawn a sphere at its offset.
				Enemy sphere = Session.AddEnemy(1, new Vector2(12.9f, offsets[i]));

				// NoClip is set on each sphere.
				sphere.NoClip = true;
				// The stored bullet position, captured once here, is the centre of the sphere's
				// later vertical bobbing.
				sphere.BulletPositionStored = sphere.BulletPosition;
				// Set both the current and previous bullet direction to Pi.
				sphere.BulletDirection = sphere.BulletDirectionPrevious = MathHelper.Pi;

				// The two outermost spheres (offsets -3 and 3) fire 07a. The four inner ones fire
				// 07b.
				if (i == 0 || i == offsets.Count - 1) {
					// Outer spheres fire 07a, with an interval that grows as Rank falls.
					sphere.SetAutoFire(0.3f + (1 - Session.Rank) * 0.3f, greytailPhase07a, true);
				} else {
					// Inner spheres fire 07b at the same interval.
					sphere.SetAutoFire(0.3f + (1 - Session.Rank) * 0.3f, greytailPhase07b, true);
				}
				
				// Each sphere bobs ±0.75 around its stored Y over a five-second back-and-forth.
				// The delegate reads its own sphere from Tag.
				sphere.Add(new Interpolator(5, InterpolatorMode.BackAndForth, 
					delegate (Interpolator k) {
						((Enemy)k.Tag).Position = new Vector2(12.9f, ((Enemy)k.Tag).BulletPositionStored.Y + (float)Math.Sin(k.Value * MathHelper.Pi * 2) * 0.75f);
					}
				) { Tag = sphere });

				// Keep the sphere for removal later.
				spheres.Add(sphere);
			}
			
			// Greytail only waits here. The spheres do the firing.
			while (true) {
				// Two-second boss wait.
				yield return BossWait[greytail,2];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;
			}

			// The spheres are removed explicitly after the phase.
			foreach (Enemy sphere in spheres) {
				sphere.RemoveSelf();
			}

			// Eighth Phase

			Session.EndBossPhase(4, true);

			// Camera quake at the start of the phase.
			Session.Scene.MainCamera.SetQuake(8, 5);

			// Same start point as before.
			position = new Vector2(9, 0);

			// Eighth phase set-up.
			Session.SetBossPhase(4000, 45, true);

			// NoClip stays on only while Greytail glides to the start point.
			greytail.NoClip = true;
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
				greytail.Position, 
				position 
			});
			// Two-second glide.
			greytail.Path.Next(2);

			// Wait for the glide to finish.
			yield return new WaitForPath(greytail);

			greytail.NoClip = false;
			// This FollowPathVertical call passes only x = 9, without the -2 and 2 used in phase
			// 3.
			greytail.Path = new FollowPathVertical(greytail.Position, Session.Player, 9, Ease.BackOut);
			// The gun burst in this phase uses 08b.
			greytail.SetGunAutoFire(0.5f, greytailPhase08b, false);

			// A single 08a volley opens each four-second cycle, fired while Greytail repositions
			// and aims.
			while (true) {
				// Fire a single 08a volley.
				BulletManager.Fire(greytailPhase08a, greytail);
                
				// Start a one-second move.
				greytail.Path.Next(1);
				// Play the aim animation.
				greytail.Sprite.Play("Aim");

				// One-second aim pause.
				yield return BossWait[greytail, 1];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;
				
				// Start the gun burst.
				greytail.PlayGunAutoFire();

				// Three seconds of gun fire.
				yield return BossWait[greytail, 3];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;
				
				// Stop the gun burst.
				greytail.PauseGunAutoFire();
			}
			
			// Clear the gun setup after the loop.
			greytail.ClearGunAutoFire();

			// Ninth Phase

			Session.EndBossPhase(4, true);

			// Camera quake at the start of the phase.
			Session.Scene.MainCamera.SetQuake(8, 5);
			// The composite is cut to 0 again for this phase.
			Session.Scene.BossBgComposite.Amount = 0;

			// Same start point as before.
			position = new Vector2(9, 0);
			
			// Ninth phase set-up.
			Session.SetBossPhase(2000, 30, false);

			// NoClip stays on only while Greytail glides to the start point.
			greytail.NoClip = true;
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
				greytail.Position, 
				position 
			});
			// Two-second glide.
			greytail.Path.Next(2);

			// Wait for the glide to finish.
			yield return new WaitForPath(greytail);

			greytail.NoClip = false;
			// Same random walk box as in phase 2.
			greytail.Path = new RandomWalkPath(greytail.Position, new Vector2(8, -2.2f), new Vector2(11, 2.2f), 0.6f, Ease.Linear);
			// The interval is 0.15 at Rank 1 and 0.35 at Rank 0.
			greytail.SetAutoFire(0.15f + (1 - Session.Rank) * 0.2f, greytailPhase09a, true);
				
			// Moves take two seconds, but each wait is four, so Greytail rests for two seconds
			// between moves.
			while (true) {
				// Pick the next point of the random walk.
				greytail.Path.Next(2);

                // Four-second boss wait.
                yield return BossWait[greytail, 4];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;
			}

			// Tenth Phase

			Session.EndBossPhase();
			
			// The composite fades in once more.
			greytailBackground.Add(new Interpolator(4, Ease.ExpoOut, delegate(Interpolator i) {
				Session.Scene.BossBgComposite.Amount = i.Value;
			}));
			
			// This phase starts at x = 10 rather than 9.
			position = new Vector2(10, 0);

			// Tenth phase set-up.
			Session.SetBossPhase(4000, 45, true);

			// NoClip stays on only while Greytail glides to the start point.
			greytail.NoClip = true;
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
				greytail.Position, 
				position 
			});
			// Two-second glide.
			greytail.Path.Next(2);

			// Wait for the glide to finish.
			yield return new WaitForPath(greytail);

			greytail.NoClip = false;
			// The random walk box is x 9–11 and y -2.2–2.2.
			greytail.Path = new RandomWalkPath(greytail.Position, new Vector2(9, -2.2f), new Vector2(11, 2.2f), 0.6f, Ease.Linear);
			// The 10a interval is 1.5 at Rank 1 and 2.5 at Rank 0.
			greytail.SetAutoFire(1.5f + (1 - Session.Rank) * 1, greytailPhase10a, true);
			// The gun burst in this phase uses 10b.
			greytail.SetGunAutoFire(2, greytailPhase10b, false);

			// Each cycle runs aim, gun, then move, and lasts 6 s.
			while (true) {
				// Play the aim animation.
				greytail.Sprite.Play("Aim");
			
				// One-second aim pause.
				yield return BossWait[greytail, 1];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;

				// This is the only call in the script that passes true to PlayGunAutoFire.
				greytail.PlayGunAutoFire(true);

				// Three seconds of gun fire.
				yield return BossWait[greytail, 3];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;
				
				// Stop the gun burst and start a two-second move.
				greytail.PauseGunAutoFire();
				// Move while the gun is paused.
				greytail.Path.Next(2);

				// Two-second boss wait.
				yield return BossWait[greytail, 2];

				// Check before the loop repeats.
				if (greytail.IsPhaseComplete) break;
            }

			// Clear the gun setup after the loop.
			greytail.ClearGunAutoFire();

            // Eleventh Phase

            Session.EndBossPhase(4, true);

			// Camera quake at the start of the phase.
			Session.Scene.MainCamera.SetQuake(8, 5);

			// Same start point as before.
			position = new Vector2(9, 0);
			
			// Eleventh phase set-up.
			Session.SetBossPhase(4000, 45, true);

			// NoClip stays on only while Greytail glides to the start point.
			greytail.NoClip = true;
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
				greytail.Position, 
				position 
			});
			// Two-second glide.
			greytail.Path.Next(2);

			// Wait for the glide to finish.
			yield return new WaitForPath(greytail);

			greytail.NoClip = false;
			// A 0.04 interval for a short 0.45 s burst per cycle.
			greytail.SetAutoFire(0.04f, greytailPhase11a, false);
			// The gun reuses 08b at an interval that depends on Rank.
			greytail.SetGunAutoFire(0.2f + (1 - Session.Rank) * 0.1f, greytailPhase08b, false);

			// One cycle lasts 12.45 s: burst, rest, lunge to the player's row, gun fire on the way
			// back, then idle.
			while (true) {
				// The stored direction is reset to the same fixed value before every burst, so
				// each burst starts the same way.
				greytail.BulletDirectionPrevious = -3.184599f;
				// Start the burst.
				greytail.PlayAutoFire();

				// 0.45-second burst.
				yield return BossWait[greytail, 0.45f];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;

				// Stop the burst.
				greytail.PauseAutoFire();

				// Four-second rest.
				yield return BossWait[greytail, 4];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;

				// The player's Y is read once when the path is built. Greytail does not keep
				// tracking during the lunge.
				greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
					position,
					new Vector2(10, Session.Player.Y),
					position
				});
				// Next(1.5) plays the leg to the player's row. The later Next(3) plays the leg
				// back to the start point.
				greytail.Path.Next(1.5f);
				// Play the aim animation.
				greytail.Sprite.Play("Aim");

				// Wait out the first leg.
				yield return BossWait[greytail, 1.5f];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;

				// Return leg, with the gun firing.
				greytail.Path.Next(3);
				// Start the gun burst.
				greytail.PlayGunAutoFire();

				// 2.5 seconds of gun fire.
				yield return BossWait[greytail, 2.5f];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;

				// The idle animation is restored once firing stops.
				greytail.PauseGunAutoFire();
				// Back to the idle animation.
				greytail.Sprite.Play("Idle");

				// Four-second rest.
				yield return BossWait[greytail, 4];

				// Check before the loop repeats.
				if (greytail.IsPhaseComplete) break;
			}
			
			// Clear the gun setup after the loop.
			greytail.ClearGunAutoFire();

			// Final Phase
            
			Session.EndBossPhase(4, true);

			// Camera quake at the start of the phase.
			Session.Scene.MainCamera.SetQuake(8, 5);

			// Same x = 10 start point as phase 10.
			position = new Vector2(10, 0);
			
			// The final phase passes the largest values of any phase.
			Session.SetBossPhase(9001, 90, true);

			// NoClip stays on only while Greytail glides to the start point.
			greytail.NoClip = true;
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
				greytail.Position, 
				position 
			});
			// Two-second glide.
			greytail.Path.Next(2);

			// Wait for the glide to finish.
			yield return new WaitForPath(greytail);

			greytail.NoClip = false;
			// The 12a interval is 0.1 at Rank 1 and 0.3 at Rank 0.
			greytail.SetAutoFire(0.1f + (1 - Session.Rank) * 0.2f, greytailPhase12a, true);
			// Greytail tracks the player's row at x = 10.
			greytail.Path = new FollowPathVertical(greytail.Position, Session.Player, 10, Ease.CubicInOut);
			
			// Two extra shooters with health 1 sit above and below at x = 12.9. Only sphere2 has
			// its previous bullet direction set, to Pi.
			Enemy sphere1 = Session.AddEnemy(1, new Vector2(12.9f, -3));

			// NoClip on the upper sphere.
			sphere1.NoClip = true;
			// The upper sphere fires 12b.
			sphere1.SetAutoFire(0.15f, greytailPhase12b, true);

			// Lower sphere.
			Enemy sphere2 = Session.AddEnemy(1, new Vector2(12.9f, 3));

			// NoClip on the lower sphere.
			sphere2.NoClip = true;
			// The lower sphere fires 12c.
			sphere2.SetAutoFire(0.15f, greytailPhase12c, true); 
			// Set the lower sphere's previous direction to Pi.
			sphere2.BulletDirectionPrevious = MathHelper.Pi;

			// One-second tracking moves, each followed by a three-second wait.
			while (true) {
				// Track the player for one second.
				greytail.Path.Next(1);
				
				// Three-second boss wait.
				yield return BossWait[greytail, 3];

				// Check whether the phase is done.
				if (greytail.IsPhaseComplete) break;
			}

			// Final Phase Results

			sphere1.RemoveSelf();
			// The spheres are removed before the phase and the boss are ended.
			sphere2.RemoveSelf();

			// The end call passes (5, true) here.
			Session.EndBossPhase(5, true);

			// End the boss.
			Session.EndBoss();

			// Win effect: the scene runs at a tenth of normal speed with the song low-pass on, and
			// both are restored after Wait[0.6].
			Session.Scene.TimeMultiplier = 0.1f;
			// Low-pass on for the song.
			AudioManager.SetVal("SongLowPass", 1);
			// A stronger and shorter quake than the phase transitions.
			Session.Scene.MainCamera.SetQuake(10, 3);
			// The composite falls from 1 to 0 over one second with CircularIn.
			greytailBackground.Add(new Interpolator(1, Ease.CircularIn, delegate(Interpolator i) {
				Session.Scene.BossBgComposite.Amount = 1f - i.Value;
			}));
			
			// Play the win cue.
			AudioManager.PlayCue("Win");

			// Hold the slowed scene briefly.
			yield return Wait[0.6f];
			
			// Low-pass off again.
			AudioManager.SetVal("SongLowPass", 0);
			// Normal time restored.
			Session.Scene.TimeMultiplier = 1.0f;
			
			// Four-second pause before the closing scene.
			yield return Wait[4];
			
			// Greytail goes back to dummy mode for the closing dialogue and glides to (9, 0).
			Session.SetBossDummy();

			// Glide back to (9, 0).
			greytail.Path = new WaypointPath(Ease.CubicInOut, new[] {
				greytail.Position, 
				new Vector2(9, 0)
			});
			// Two-second glide.
			greytail.Path.Next(2);

			// Wait for the glide to finish.
			yield return Wait[4];

			// A talk cue plays with the win dialogue.
			AudioManager.PlayCue("Stage04Talk01");
			// Show the win dialogue.
			Session.ShowDialogue(dialogueGreytailWin);

			// Null yield after the dialogue, as before.
			yield return null;

			// EndBossPhase(false) is also called here, as it was before the first phase.
			Session.EndBossPhase(false);
			
			// Fade out the scene.
			Session.Scene.FadeOut();

			// EndBossBattle comes only after the three-second fade-out.
			yield return Wait[3];

			// Close the boss battle.
			Session.EndBossBattle();
		}
	}
}
