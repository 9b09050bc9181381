/*
 * Runs the first stage of the game. The constructor loads every texture, bullet definition and
 * dialogue the stage uses, and builds a layered scrolling background plus a boss overlay. Script
 * is an iterator of instructions whose yields pause a timeline. That timeline spawns waves of red
 * and white cat enemies, each paired with a Behavior1 or Behavior5 script firing a minion bullet
 * definition, then runs two boss battles: Archibald in three phases and Candynce in five. Between
 * waits the script changes scene state set up in the constructor, such as background colour,
 * scroll speed and the boss background composite, so construction must finish before Script is
 * run.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Game;
using IxteTia.Escapement.Rendering;
using IxteTia.Escapement.Scripting;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
	/// <summary>
	/// Stage subclass whose constructor does all loading and scene setup, and whose Script override
	/// drives the timeline by yielding wait instructions between enemy spawns and boss phases.
	/// </summary>
	class Stage01 : Stage
	{
		/// <summary>
		/// Health passed to every MajinNekoRed spawned in Script; every white cat uses
		/// bigCatHealth, 38 times as much.
		/// </summary>
		private const int catHealth = 10;
		private const int bigCatHealth = 380;
		
		/// <summary>
		/// Parent entity for all background and overlay sprites; it also hosts the Interpolators,
		/// receives the SetScroll calls, and its Color is lerped from LightSteelBlue to White in
		/// Script.
		/// </summary>
		private Entity background;
		private Sprite bgSky;
		/// <summary>
		/// Night sky drawn over bgSky; Script fades it from White to Transparent over ten seconds
		/// for the night-to-day change.
		/// </summary>
		private Sprite bgNight;
		private Sprite bgMoon;
		private ScrollingSprite bgClouds1;
		private ScrollingSprite bgClouds2;
		private ScrollingSprite bgHills1;
		private ScrollingSprite bgHills2;
		
		/// <summary>
		/// Swipe texture passed to StartBossBattle only for the Candynce fight; Archibald's battle
		/// starts without one.
		/// </summary>
		private Texture2D candynceSwipe;
		/// <summary>
		/// Unlike the other sprites, these two are registered with the OverlayLayer rather than the
		/// BackgroundLayer.
		/// </summary>
		private Sprite candynceBackground;
		private Sprite candynceOverlay;
		
		/// <summary>
		/// Boss entities kept for their whole battle; Script assigns a new Path to them for every
		/// move and reads Position and IsPhaseComplete from them.
		/// </summary>
		private Archibald archibald;
		private Candynce candynce;
		
		/// <summary>
		/// Bullet patterns loaded in the constructor: the minionCat definitions go to wave
		/// behaviors, the rest are fired by the bosses directly or through autofire.
		/// </summary>
		private BulletDefinition minionCat01;
		private BulletDefinition minionCat02;
		private BulletDefinition minionCat03;
		private BulletDefinition archibaldPhase01a;
		private BulletDefinition archibaldPhase01b;
		private BulletDefinition archibaldPhase02a;
		private BulletDefinition archibaldPhase02b;
		private BulletDefinition archibaldPhase03;
		private BulletDefinition candynceBasic01;
		private BulletDefinition candynceBasic02;
		private BulletDefinition candynceSpecial01a;
		private BulletDefinition candynceSpecial01b;
		private BulletDefinition candynceSpecial02a;
		private BulletDefinition candynceSpecial02b;
		private BulletDefinition candynceSpecial02c;
		private BulletDefinition candynceSpecial03a;

		/// <summary>
		/// The two Demo dialogues replace the normal Candynce win and lose dialogues when
		/// AeternumGame.IsTrialMode is set.
		/// </summary>
		private Dialogue dialogueStage01Begin;
		private Dialogue dialogueArchibaldMeet;
		private Dialogue dialogueArchibaldWin;
		private Dialogue dialogueArchibaldLose;
		private Dialogue dialogueCandynceMeet;
		private Dialogue dialogueCandynceWin;
		private Dialogue dialogueCandynceLose;
		private Dialogue dialogueCandynceDemoWin;
		private Dialogue dialogueCandynceDemoLose;

		/// <summary>
		/// Reusable instruction objects indexed by seconds, and by boss and seconds, so Script can
		/// write yield return Wait[4f] or BossWait[archibald, 3f].
		/// </summary>
		WaitForSeconds Wait = new WaitForSeconds();
		BossPhaseWait BossWait = new BossPhaseWait();

		public Stage01()
		{
			// Load content
			var bgSkyTex = content.Load<Texture2D>("Textures\\Backgrounds\\sky01");
			var bgNightTex = content.Load<Texture2D>("Textures\\Backgrounds\\nightsky01");
			var bgMoonTex = content.Load<Texture2D>("Textures\\Backgrounds\\moonb");
			var bgCloudsTex = content.Load<Texture2D>("Textures\\Backgrounds\\clouds01");
			var bgCloudsTex02 = content.Load<Texture2D>("Textures\\Backgrounds\\clouds02");
			var bgHillsTex = content.Load<Texture2D>("Textures\\Backgrounds\\hills01");

			// Archibald is constructed with the content manager; Candynce is constructed without
			// it.
			archibald = new Archibald(content);
			candynce = new Candynce();
			
			candynceSwipe = content.Load<Texture2D>("Textures\\Transitions\\brushstrokeswipe");
			
			minionCat01 = content.Load<BulletDefinition>("Bullets\\Stage01\\MinionCat01");
			minionCat02 = content.Load<BulletDefinition>("Bullets\\Stage01\\MinionCat02");
			minionCat03 = content.Load<BulletDefinition>("Bullets\\Stage01\\MinionCat03");
			archibaldPhase01a = content.Load<BulletDefinition>("Bullets\\Stage01\\ArchibaldPhase01a");
			archibaldPhase01b = content.Load<BulletDefinition>("Bullets\\Stage01\\ArchibaldPhase01b");
			archibaldPhase02a = content.Load<BulletDefinition>("Bullets\\Stage01\\ArchibaldPhase02a");
			archibaldPhase02b = content.Load<BulletDefinition>("Bullets\\Stage01\\ArchibaldPhase02b");
			archibaldPhase03 = content.Load<BulletDefinition>("Bullets\\Stage01\\ArchibaldPhase03");
			candynceBasic01 = content.Load<BulletDefinition>("Bullets\\Stage01\\CandynceBasic01");
			candynceBasic02 = content.Load<BulletDefinition>("Bullets\\Stage01\\CandynceBasic02");
			candynceSpecial01a = content.Load<BulletDefinition>("Bullets\\Stage01\\CandynceSpecial01a");
			candynceSpecial01b = content.Load<BulletDefinition>("Bullets\\Stage01\\CandynceSpecial01b");
			candynceSpecial02a = content.Load<BulletDefinition>("Bullets\\Stage01\\CandynceSpecial02a");
			candynceSpecial02b = content.Load<BulletDefinition>("Bullets\\Stage01\\CandynceSpecial02b");
			candynceSpecial02c = content.Load<BulletDefinition>("Bullets\\Stage01\\CandynceSpecial02c");
			candynceSpecial03a = content.Load<BulletDefinition>("Bullets\\Stage01\\CandynceSpecial03a");

			// Setup background
			background = Session.Scene.Add(new Entity(){ Color = Color.LightSteelBlue });
			// Each sprite is both attached to the background entity and registered with a scene
			// layer; the point-clamp sampler is set on the sky, night and moon sprites.
			background.Add(bgSky = new Sprite(bgSkyTex, new Vector2(0f, 360f)){ SamplerState = SamplerState.PointClamp });
			Session.Scene.BackgroundLayer.Add(bgSky);
			background.Add(bgNight = new Sprite(bgNightTex, new Vector2(0f, 360f)){ SamplerState = SamplerState.PointClamp });
			Session.Scene.BackgroundLayer.Add(bgNight);
			// The moon's position is given in pixels and converted to world units by
			// Global.PixelsToMeters, as are the other layer offsets here.
			background.Add(bgMoon = new Sprite(bgMoonTex, new Vector2(256f, 256f)){ Position = Global.PixelsToMeters(800, -50), SamplerState = SamplerState.PointClamp });
			Session.Scene.BackgroundLayer.Add(bgMoon);

			// Scroll multipliers rise from 0.02 for the far clouds through 0.04 and 0.4 to 1 for
			// the front hills, so the layers scroll at different rates.
			background.Add(bgClouds2 = new ScrollingSprite(bgCloudsTex02){ Position = Global.PixelsToMeters(0, -110), Multiplier = 0.02f });
			Session.Scene.BackgroundLayer.Add(bgClouds2);
			background.Add(bgClouds1 = new ScrollingSprite(bgCloudsTex, new Vector2(0f, 360f)){ Multiplier = 0.04f });
			Session.Scene.BackgroundLayer.Add(bgClouds1);
			
			// Both hill layers share one texture; the back copy sits 60 pixels higher than the
			// front one and is tinted SlateGray.
			background.Add(bgHills1 = new ScrollingSprite(bgHillsTex, new Vector2(0f, 140f)){ Position = Global.PixelsToMeters(0, 300), Color = Color.SlateGray, Multiplier = 0.4f });
			Session.Scene.BackgroundLayer.Add(bgHills1);
			background.Add(bgHills2 = new ScrollingSprite(bgHillsTex, new Vector2(0f, 140f)){ Position = Global.PixelsToMeters(0, 360), Multiplier = 1f });
			Session.Scene.BackgroundLayer.Add(bgHills2);
			
			// Candynce background is drawn at double scale with its origin at (0, 180).
			background.Add(candynceBackground = new Sprite()
			{
				Scale = new Vector2(2f),
				Texture = content.Load<Texture2D>("Textures\\Backgrounds\\candynce"),
				Origin = new Vector2(0f, 180f)
			});
			Session.Scene.OverlayLayer.Add(candynceBackground);
			
			// The overlay is centred by an Origin of 340, half of its 680 by 680 source rectangle,
			// placed at pixel x 640, multiplied over what lies under it, and sampled with wrapping
			// so the pattern repeats.
			background.Add(candynceOverlay = new Sprite()
			{
				Position = Global.PixelsToMeters(640, 0),
				Scale = new Vector2(2.2f),
				Color = new Color(20, 75, 110),
				Texture = content.Load<Texture2D>("Textures\\Backgrounds\\denim-daisies"),
				Origin = new Vector2(340f),
				SourceRectangle = new Rectangle(0, 0, 680, 680),
				BlendState = BlendStates.Multiply,
				SamplerState = SamplerState.LinearWrap
			});
			Session.Scene.OverlayLayer.Add(candynceOverlay);

			// Repeating 20-second interpolator; the rotation is TwoPi times the interpolator
			// value, so a value sweeping from 0 to 1 gives one full turn per cycle.
			background.Add(new Interpolator(20f, InterpolatorMode.Enabled | InterpolatorMode.Repeat, i => candynceOverlay.Rotation = MathHelper.TwoPi * i.Value));
			
			// Starting horizontal scroll of 0.2; Script later eases it to 0.08 before Archibald,
			// up to 0.9 in his first phase and back to 0.2 after him.
			SetScroll(background, new Vector2(0.2f, 0f));

			dialogueStage01Begin = content.Load<Dialogue>("Dialogues\\stage01-begin");
			dialogueArchibaldMeet = content.Load<Dialogue>("Dialogues\\stage01-archibald-meet");
			dialogueArchibaldWin  = content.Load<Dialogue>("Dialogues\\stage01-archibald-win");
			dialogueArchibaldLose = content.Load<Dialogue>("Dialogues\\stage01-archibald-lose");
			dialogueCandynceMeet = content.Load<Dialogue>("Dialogues\\stage01-candynce-meet");
			dialogueCandynceWin  = content.Load<Dialogue>("Dialogues\\stage01-candynce-win");
			dialogueCandynceLose = content.Load<Dialogue>("Dialogues\\stage01-candynce-lose");
			dialogueCandynceDemoWin  = content.Load<Dialogue>("Dialogues\\stage01-candynce-demo-win");
			dialogueCandynceDemoLose = content.Load<Dialogue>("Dialogues\\stage01-candynce-demo-lose");

			// Forces a garbage collection once all loading and scene setup is done.
			System.GC.Collect();
		}

		public override IEnumerator<IInstruction> Script()
		{
			// Starts the stage music cue; the Candynce fight switches to the Stage01Boss cue.
			AudioManager.PlayCue("Stage01");
			
			Session.Scene.FadeIn();
			
			// Each Wait[n] yields an n-second instruction; the yield return null after
			// ShowDialogue hands control back to the script runner before HudLayer.SetStage runs.
			yield return Wait[4f];
			Session.ShowDialogue(dialogueStage01Begin);
			yield return null;
			HudLayer.SetStage(1);
			yield return Wait[4f];

			// Turtle cat train
			// Red cats, small
			var path01 = new[]
			{
				new Vector2(10.1f, -1.2f),
				new Vector2(10f, -0.9f),
				new Vector2(9.9f, -0.4f),
				new Vector2(10.1f, 0.1f),
				new Vector2(10.4f, 0.8f),
				new Vector2(10f, 1.2f),
				new Vector2(10.1f, 1.6f),
				new Vector2(9.9f, 2f),
				new Vector2(10f, 2.2f),
				new Vector2(10.4f, 2.5f)
			};
			// Ten red cats, one per path01 point: each enters at x 13.4 with Y one more than its
			// point, eases to the point with CubeOut and leaves at Y one less. Because i / 4f is
			// float division, the second Behavior1 argument steps by 0.25, from 0.5 at i 0 to 2.75
			// at i 9.
			for (var i = 0; i < path01.Length; i++)
			{
				var p = path01[i];
				var cat = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.CubeOut, new Vector2(13.4f, p.Y + 1f), p, new Vector2(13.4f, p.Y - 1f)));
				Session.ScriptManager.Execute(new Behavior1(cat, 0.5f + i / 4f, 1.5f, 1.5f, 2f, minionCat01));
			}

			yield return Wait[4f];

			var path02 = new[]
			{
				new Vector2(10.1f, 1.2f),
				new Vector2(10f, 0.9f),
				new Vector2(9.9f, 0.4f),
				new Vector2(10.1f, -0.1f),
				new Vector2(10.4f, -0.8f),
				new Vector2(10f, -1.2f),
				new Vector2(10.1f, -1.6f),
				new Vector2(9.9f, -2f),
				new Vector2(10f, -2.2f),
				new Vector2(10.4f, -2.5f)
			};
			// Mirror of the first wave: path02 is path01 with every Y negated, and the entry and
			// exit offsets are swapped to minus 1 and plus 1.
			for (var i = 0; i < path02.Length; i++)
			{
				var p = path02[i];
				var cat = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.CubeOut, new Vector2(13.4f, p.Y - 1f), p, new Vector2(13.4f, p.Y + 1f)));
				Session.ScriptManager.Execute(new Behavior1(cat, 0.5f + i / 4f, 1.5f, 1.5f, 2f, minionCat01));
			}
			
			yield return Wait[5f];

			var pusher01 = new[]
			{
				new Vector2(12f, 5f),
				new Vector2(10f, 3f),
				new Vector2(12f, 1f),
				new Vector2(10f, -1f),
				new Vector2(12f, -3f),
				new Vector2(10f, -5f)
			};
			// Vector2 is a struct, so CopyTo copies values and editing pusher01b[i].X in place
			// shifts only the copy by 0.7, leaving pusher01 unchanged for the a cats.
			var pusher01b = new Vector2[pusher01.Length];
			pusher01.CopyTo(pusher01b, 0);
			for (var i = 0; i < pusher01b.Length; i++) pusher01b[i].X += 0.7f;
			// Ten pairs of red cats follow the zigzag with Linear easing; both cats of a pair get
			// the same second Behavior5 argument, 0.5 + i / 4, so pairs differ by 0.25.
			for (var i = 0; i < 10; i++)
			{
				// Asymmetrical red cats
				var cat01a = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.Linear, pusher01));
				Session.ScriptManager.Execute(new Behavior5(cat01a, 0.5f + i / 4f, 1f, 0f, minionCat01));
				var cat01b = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.Linear, pusher01b));
				Session.ScriptManager.Execute(new Behavior5(cat01b, 0.5f + i / 4f, 1f, 0f, minionCat01));
			}

			yield return Wait[5f];
			
			// One white cat moves in along Y 0 to x 10 and back out to x 14 with CubeInOut; it
			// fires minionCat03, and its second Behavior1 argument is 0 rather than staggered.
			var catW01a = Session.AddEnemy<MajinNekoWhite>(bigCatHealth, new WaypointPath(Ease.CubeInOut, new Vector2(14f, 0f), new Vector2(10f, 0f), new Vector2(14f, 0f)));
			Session.ScriptManager.Execute(new Behavior1(catW01a, 0f, 4f, 6f, 0f, minionCat03));
			
			yield return Wait[5f];
			
			// Over ten seconds the night sprite fades to transparent while the background colour
			// goes to White; the second callback sets both end values exactly when the
			// interpolator finishes.
			background.Add(new Interpolator(10f, i =>
			{
				bgNight.Color = Color.Lerp(Color.White, Color.Transparent, i.Value);
				background.Color = Color.Lerp(Color.LightSteelBlue, Color.White, i.Value);
			}, i =>
			{
				bgNight.Color = Color.Transparent;
				background.Color = Color.White;
			}));

			// Twenty red cats whose points alternate between negative and positive Y; entry and
			// exit are both at x 14 on the point's own Y, and the second Behavior1 argument steps
			// by 0.1, from 0.5 at i 0 to 2.4 at i 19.
			var path03 = new[]
			{
				new Vector2(9.6f, -1.8f),
				new Vector2(10f, 1.4f),
				new Vector2(10.2f, -1.5f),
				new Vector2(10.4f, 1.3f),
				new Vector2(10.6f, -1.9f),
				new Vector2(9.9f, 1.4f),
				new Vector2(9.4f, -1.7f),
				new Vector2(11.3f, 1.2f),
				new Vector2(10.9f, -1.4f),
				new Vector2(11.1f, 2.2f),
				new Vector2(10.7f, -2.1f),
				new Vector2(9.6f, 2f),
				new Vector2(11.2f, -2.3f),
				new Vector2(11.1f, 2.4f),
				new Vector2(10.3f, -1.9f),
				new Vector2(10.4f, 1.7f),
				new Vector2(9.9f, -1.4f),
				new Vector2(11f, 1.4f),
				new Vector2(11.2f, -1.6f),
				new Vector2(10.4f, 1.8f)
			};
			for (var i = 0; i < path03.Length; i++)
			{
				var v = path03[i];
				var cat = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.Linear, new Vector2(14f, v.Y), v, new Vector2(14f, v.Y)));
				Session.ScriptManager.Execute(new Behavior1(cat, 0.5f + i / 10f, 0.5f, 1f, 5f, minionCat02));
			}

			yield return Wait[5f];
			
			// Two white cats that cross: one enters at Y -1.5 and leaves at 1.5, the other the
			// reverse.
			var catW02a = Session.AddEnemy<MajinNekoWhite>(bigCatHealth, new WaypointPath(Ease.CubeInOut, new Vector2(14f, -1.5f), new Vector2(10f, -1.5f), new Vector2(14f, 1.5f)));
			Session.ScriptManager.Execute(new Behavior1(catW02a, 0f, 4f, 6f, 0f, minionCat03));
			var catW02b = Session.AddEnemy<MajinNekoWhite>(bigCatHealth, new WaypointPath(Ease.CubeInOut, new Vector2(14f, 1.5f), new Vector2(10f, 1.5f), new Vector2(14f, -1.5f)));
			Session.ScriptManager.Execute(new Behavior1(catW02b, 0f, 4f, 6f, 0f, minionCat03));
			
			yield return Wait[6f];
			
			// Tube tunnel of red cats
			for (var i = 0; i < 8; i++)
			{
				// In a tube to the right and move down
				var cat03a = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath
				(
					Ease.CubeOut,
					new Vector2(12f - 3f * i / 4f + 1f, 4f),
					new Vector2(12f - 3f * i / 4f, 0.9f + i / 5f),
					new Vector2(12f - 3f * i / 4f - 1f, -4f)
				));
				// Each tube cat's column steps by 0.75 per index: for i 0 the waypoints are (13,
				// 4), (12, 0.9) and (11, -4); for i 7 they are (7.75, 4), (6.75, 2.3) and (5.75,
				// -4).
				Session.ScriptManager.Execute(new Behavior1(cat03a, 0.5f + i / 4f, 1f, 3.5f, 2f, minionCat02));
			}
			
			yield return Wait[4f];
			
			// Second tube mirrors the first in Y: entry at Y -4, middle at -0.9 minus i / 5, exit
			// at Y 4, with the same columns.
			for (var i = 0; i < 8; i++)
			{
				// In a tube to the right and move up
				var cat03b = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath
				(
					Ease.CubeOut,
					new Vector2(12f - 3f * i / 4f + 1f, -4f),
					new Vector2(12f - 3f * i / 4f, -0.9f - i / 5f),
					new Vector2(12f - 3f * i / 4f - 1f, 4f)
				));
				Session.ScriptManager.Execute(new Behavior1(cat03b, 0.5f + i / 4f, 1f, 3.5f, 2f, minionCat02));
			}
			
			yield return Wait[5f];
			
			// Diagonals of red cats
			var pusher02 = new[]
			{
				new Vector2(12f, -5f),
				new Vector2(10f, -3f),
				new Vector2(12f, -1f),
				new Vector2(10f, 1f),
				new Vector2(12f, 3f),
				new Vector2(10f, 5f),
			};
			// pusher02 is pusher01 with Y negated and gets the same 0.7 X shift for its copy; here
			// the ten pairs differ by 0.2 through i / 5, and the third Behavior5 argument is 0.9.
			var pusher02b = new Vector2[pusher02.Length];
			pusher02.CopyTo(pusher02b, 0);
			for (var i = 0; i < pusher02b.Length; i++) pusher02b[i].X += 0.7f;
			for (var i = 0; i < 10; i++)
			{
				var cat04a = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.Linear, pusher02));
				Session.ScriptManager.Execute(new Behavior5(cat04a, 0.5f + i / 5f, 0.9f, 0f, minionCat01));
				var cat04b = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.Linear, pusher02b));
				Session.ScriptManager.Execute(new Behavior5(cat04b, 0.5f + i / 5f, 0.9f, 0f, minionCat01));
			}
			
			yield return Wait[6f];

			// Eases the scroll down to 0.08 over one second with CubeIn as the Archibald battle
			// begins.
			this.SetScroll(background, new Vector2(0.08f, 0f), 1f, Ease.CubeIn);

			// Removes the bullets still owned by enemies before the boss enters.
			BulletManager.Clear(Owner.Enemy, false);
			
			// Archibald Phase!!!
			Session.StartBossBattle(archibald);
			Session.SetBossDummy();
			// Archibald enters from (14, 0) to (9, 0); Path.Next(2f) starts the move and
			// WaitForPath holds the script until his path finishes.
			archibald.Path = new WaypointPath(Ease.CubeOut, new Vector2(14f, 0f), new Vector2(9f, 0f));

			archibald.Path.Next(2f);
			yield return new WaitForPath(archibald);
			
			Session.ShowDialogue(dialogueArchibaldMeet);
			yield return null;
			yield return Wait[2f];
			
			// Phase 1
			Session.EndBossPhase(false);
			Session.BeginBoss("Archibald, the Cat Wrangler", dialogueArchibaldLose);
			this.SetScroll(background, new Vector2(0.9f, 0f), 4f, Ease.SineIn);
			const int archP01 = 3100;
			Vector2 archP01b;
			// All three Archibald phases call SetBossPhase with 3100 and 30.
			Session.SetBossPhase(archP01, 30f);
			// The assignment inside the condition sets archP01b to (9, 0) before the comparison;
			// the reposition with NoClip raised runs only when his position is not exactly that
			// point.
			if (archibald.Position != (archP01b = new Vector2(9f, 0f)))
			{
				// Reset for phase 1
				archibald.NoClip = true;
				archibald.Path = new WaypointPath(Ease.CubeOut, archibald.Position, archP01b);
				archibald.Path.Next(4f);
				yield return new WaitForPath(archibald);
				archibald.NoClip = false;
			}
			// From (9, 0) he follows the player vertically; the third argument is 11 minus 2.5
			// times Session.Rank, so Rank 0 gives 11 and Rank 1 gives 8.5.
			archibald.Path = new FollowPathVertical(new Vector2(9f, 0f), Session.Player, 11f - Session.Rank * 2.5f, Ease.SineInOut);
			archibald.SetAutoFire(2f, archibaldPhase01a);
			// Each pass moves for 2 seconds, waits on BossWait for 3, then fires
			// archibaldPhase01b; the IsPhaseComplete check after the wait is the only way out, so
			// no extra volley fires once the phase ends.
			while (true)
			{
				archibald.Path.Next(2f);
				
				yield return BossWait[archibald, 3f];
				if (archibald.IsPhaseComplete) break;
				BulletManager.Fire(archibaldPhase01b, archibald);
			}
			
			// Phase 2
			Session.EndBossPhase();
			const int archP02 = 3100;
			Vector2 archP02b;
			Session.SetBossPhase(archP02, 30f);
			if (archibald.Position != (archP02b = new Vector2(9f, 0f)))
			{
				// Reset for phase 2
				archibald.NoClip = true;
				archibald.Path = new WaypointPath(Ease.CubeOut, archibald.Position, archP02b);
				archibald.Path.Next(2f);
				yield return new WaitForPath(archibald);
				archibald.NoClip = false;
			}
			
			// Phase 2 picks moves at random between the corners (8, -1.5) and (9, 1.5), starting
			// from his current position.
			archibald.Path = new RandomPath(archibald.Position, new Vector2(8f, -1.5f), new Vector2(9f, 1.5f), Ease.QuadInOut);
			// Autofire with archibaldPhase02a at 0.08 is set up with both flags false and toggled
			// each cycle: played during the 3-second move, paused for 0.2 after archibaldPhase02b
			// fires.
			archibald.SetAutoFire(0.08f, archibaldPhase02a, false, false);
			do
			{
				archibald.PlayAutoFire();
				archibald.Path.Next(3f);
				
				yield return BossWait[archibald, 3f];
				if (archibald.IsPhaseComplete) break;

				BulletManager.Fire(archibaldPhase02b, archibald);
				archibald.PauseAutoFire();
				yield return BossWait[archibald, 0.2f];
			} while (!archibald.IsPhaseComplete);
			
			// Final Phase
			Session.EndBossPhase();
			const int archP03 = 3100;
			Session.SetBossPhase(archP03, 30f);
			// Reset for phase 3
			archibald.NoClip = true;
			// Phase 3 always recentres on (9, 0) over one second, with no position check, before
			// its autofire starts.
			archibald.Path = new WaypointPath(Ease.CubeOut, archibald.Position, new Vector2(9f, 0f));
			archibald.Path.Next(1f);
			yield return new WaitForPath(archibald);
			archibald.NoClip = false;
			
			archibald.SetAutoFire(4f, archibaldPhase03);
			// Phase 3 has no loop; only the archibaldPhase03 autofire runs while WaitForPhase
			// holds the script.
			yield return new WaitForPhase(archibald);
			
			
			// Killed Archibald
			Session.EndBossPhase();
			// The boss is ended and replaced by a dummy, but the battle stays open until
			// EndBossBattle, after Archibald has flown off toward (10, 7).
			Session.EndBoss();
			Session.SetBossDummy();

			yield return Wait[2f];
			
			Session.ShowDialogue(dialogueArchibaldWin);
			yield return null;
			archibald.Path = new WaypointPath(Ease.CubeOut, archibald.Position, new Vector2(10f, 7f));
			archibald.Path.Next(2f);
			yield return new WaitForPath(archibald);

			Session.EndBossPhase(false);
			Session.EndBossBattle();
			// Scroll eases back to 0.2 over 3 seconds with QuadOut.
			this.SetScroll(background, new Vector2(0.2f, 0f), 3f, Ease.QuadOut);
			
			yield return Wait[1f];


			for (var i = 0; i < 9; i++)
			{
				float y;
				// The variable y holds the middle waypoint's x, 5 + 0.75 i, and the middle Y is
				// -0.8 minus cos(2x) / 2; for i 0, cos(10) is about -0.84, giving a middle point
				// near (5, -0.38) between the entry (14, -1) and the exit (4, -4).
				var path08 = new WaypointPath
				(
					Ease.CubeOut,
					new Vector2(14f, -1f - i / 4f),
					new Vector2(y = 5f + 3f * i / 4f, -0.8f - (float)System.Math.Cos(y * 2f) / 2f),
					new Vector2(5f + 3f * i / 4f - 1f, -4f)
				);
				var cat08 = Session.AddEnemy<MajinNekoRed>(catHealth, path08);
				Session.ScriptManager.Execute(new Behavior1(cat08, 0.5f + i / 4f, 1.5f, 1.5f, 5f, minionCat01));
			}
			for (var i = 0; i < 9; i++)
			{
				float y;
				// Mirror of the previous wave: entry, middle and exit Y values have their signs
				// flipped.
				var path08 = new WaypointPath
				(
					Ease.CubeOut,
					new Vector2(14f, 1f + i / 4f),
					new Vector2(y = 5f + 3f * i / 4f, 0.8f + (float)System.Math.Cos(y * 2f) / 2f),
					new Vector2(5f + 3f * i / 4f - 1f, 4f)
				);
				var cat08 = Session.AddEnemy<MajinNekoRed>(catHealth, path08);
				Session.ScriptManager.Execute(new Behavior1(cat08, 0.5f + i / 4f, 1.5f, 1.5f, 5f, minionCat01));
			}
			
			yield return Wait[4f];
			
			var pusher08 = new[]
			{
				new Vector2(11f, 5f),
				new Vector2(7f, 3f),
				new Vector2(9f, 1f),
				new Vector2(5f, -1f),
				new Vector2(7f, -3f),
				new Vector2(3f, -5f),
			};
			// pusher08b is shifted 0.7 in X and 0.3 in Y; this zigzag reaches lower x values, down
			// to 3, and the ten pairs differ by 1 / 3.
			var pusher08b = new Vector2[pusher08.Length];
			pusher08.CopyTo(pusher08b, 0);
			for (var i = 0; i < pusher08b.Length; i++)
			{
				pusher08b[i].X += 0.7f;
				pusher08b[i].Y += 0.3f;
			}
			for (var i = 0; i < 10; i++)
			{
				var cat08a = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.Linear, pusher08));
				Session.ScriptManager.Execute(new Behavior5(cat08a, 0.5f + i / 3f, 1f, 0f, minionCat01));
				var cat08b = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.Linear, pusher08b));
				Session.ScriptManager.Execute(new Behavior5(cat08b, 0.5f + i / 3f, 1f, 0f, minionCat01));
			}
			
			yield return Wait[2f];
			
			// Three white cats share the entry (14, 1); their second Behavior1 arguments are 0, 2
			// and 4.
			var catW08a = Session.AddEnemy<MajinNekoWhite>(bigCatHealth, new WaypointPath(Ease.CubeInOut, new Vector2(14f, 1f), new Vector2(10f, 0f), new Vector2(14f, -1.5f)));
			Session.ScriptManager.Execute(new Behavior1(catW08a, 0f, 4f, 6f, 0f, minionCat03));
			var catW08b = Session.AddEnemy<MajinNekoWhite>(bigCatHealth, new WaypointPath(Ease.CubeInOut, new Vector2(14f, 1f), new Vector2(11f, -1.5f), new Vector2(14f, -1.5f)));
			Session.ScriptManager.Execute(new Behavior1(catW08b, 2f, 4f, 6f, 0f, minionCat03));
			var catW08c = Session.AddEnemy<MajinNekoWhite>(bigCatHealth, new WaypointPath(Ease.CubeInOut, new Vector2(14f, 1f), new Vector2(11f, 1.5f), new Vector2(14f, -1f)));
			Session.ScriptManager.Execute(new Behavior1(catW08c, 4f, 4f, 6f, 0f, minionCat03));
			
			yield return Wait[4f];

			var pusher09 = new[]
			{
				new Vector2(12f, 5f),
				new Vector2(8f, 3f),
				new Vector2(10f, 1f),
				new Vector2(6f, -1f),
				new Vector2(8f, -3f),
				new Vector2(4f, -5f),
			};
			// pusher09 is pusher08 moved 1 further in X, with the same 0.7 and 0.3 shift for its
			// copy; this wave has 15 pairs instead of ten.
			var pusher09b = new Vector2[pusher09.Length];
			pusher09.CopyTo(pusher09b, 0);
			for (var i = 0; i < pusher09b.Length; i++)
			{
				pusher09b[i].X += 0.7f;
				pusher09b[i].Y += 0.3f;
			}
			for (var i = 0; i < 15; i++)
			{
				var cat09a = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.Linear, pusher09));
				Session.ScriptManager.Execute(new Behavior5(cat09a, 0.5f + i / 3f, 1f, 0f, minionCat01));
				var cat09b = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.Linear, pusher09b));
				Session.ScriptManager.Execute(new Behavior5(cat09b, 0.5f + i / 3f, 1f, 0f, minionCat01));
			}
			
			yield return Wait[4f];
			
			var path09a = new[]
			{
				new Vector2(10f, -2.2f),
				new Vector2(10.1f, -2f),
				new Vector2(9.9f, -1.6f),
				new Vector2(10f, -1.2f),
				new Vector2(10.4f, -0.8f),
				new Vector2(10.1f, -0.1f),
				new Vector2(10.3f, 0.4f),
				new Vector2(9.9f, 1f),
				new Vector2(10.1f, 1.2f),
				new Vector2(10.4f, 1.5f)
			};
			// Ten red cats rising through path09a, with entry Y one less and exit Y one more than
			// each point, and the second argument stepping by 0.2.
			for (var i = 0; i < path09a.Length; i++)
			{
				var p = path09a[i];
				var cat = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.CubeOut, new Vector2(13.4f, p.Y - 1f), p, new Vector2(13.4f, p.Y + 1f)));
				Session.ScriptManager.Execute(new Behavior1(cat, 0.5f + i / 5f, 1.5f, 1.5f, 2f, minionCat01));
			}
			
			yield return Wait[4f];
			
			var path09b = new[]
			{
				new Vector2(10.4f, 2.5f),
				new Vector2(10f, 2.2f),
				new Vector2(9.9f, 2f),
				new Vector2(10.1f, 1.6f),
				new Vector2(10f, 1.2f),
				new Vector2(10.4f, 0.8f),
				new Vector2(10.1f, 0.1f),
				new Vector2(9.9f, -0.4f),
				new Vector2(10.3f, -1f),
				new Vector2(10.1f, -1.5f)
			};
			// path09b runs the other way, with entry Y one more and exit Y one less, and a step of
			// 1 / 3 per cat.
			for (var i = 0; i < path09b.Length; i++)
			{
				var p = path09b[i];
				var cat = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.CubeOut, new Vector2(13.4f, p.Y + 1f), p, new Vector2(13.4f, p.Y - 1f)));
				Session.ScriptManager.Execute(new Behavior1(cat, 0.5f + i / 3f, 1.5f, 1.5f, 2f, minionCat01));
			}
			
			yield return Wait[10f];
			
			// Values given to SetBossPhase: candy01 with 30 for phases 1 and 3, candy02 with 60
			// and true for phases 2, 4 and 5.
			const int candy01 = 2200, candy02 = 3900;
			
			BulletManager.Clear(Owner.Enemy, false);

			// Candynce Phase
			Session.StartBossBattle(candynce, candynceSwipe);
			Session.SetBossDummy();
			// Candynce enters from (14, 0.5) to (9, 0) before her meeting dialogue.
			candynce.Path = new WaypointPath(Ease.CubeOut, new Vector2(14f, 0.5f), new Vector2(9f, 0f));
			
			candynce.Path.Next(2f);
			yield return new WaitForPath(candynce);
			
			Session.ShowDialogue(dialogueCandynceMeet);
			yield return null;
			yield return Wait[2f];
			
			// Phase 1
			Session.EndBossPhase(false);
			// In trial mode the demo lose dialogue is passed to BeginBoss in place of the normal
			// one.
			if (AeternumGame.IsTrialMode)
				Session.BeginBoss("Candynce Sky", dialogueCandynceDemoLose);
			else
				Session.BeginBoss("Candynce Sky", dialogueCandynceLose);
			
			AudioManager.PlayCue("Stage01Boss");
			
			Session.SetBossPhase(candy01, 30f);
			// Phase 1 recentres on (9, 0) with NoClip raised, then fires candynceBasic01 once per
			// 5-second BossWait until the phase completes.
			candynce.NoClip = true;
			candynce.Path = new WaypointPath(Ease.CubeOut, candynce.Position, new Vector2(9f, 0f));
			candynce.Path.Next(2f);
			yield return new WaitForPath(candynce);
			candynce.NoClip = false;
			
			do
			{
				BulletManager.Fire(candynceBasic01, candynce);
				yield return BossWait[candynce, 5f];
			} while (!candynce.IsPhaseComplete);

			
			// Phase 2
			Session.EndBossPhase(true);
			// Uses background as the host of an interpolator that raises BossBgComposite.Amount
			// from 0 to 1 over 2 seconds with QuadIn; phase 3 sets it straight back to 0.
			background.Add(new Interpolator(2f, Ease.QuadIn, i => Session.Scene.BossBgComposite.Amount = i.Value));
			Session.SetBossPhase(candy02, 60f, true);
			candynce.NoClip = true;
			candynce.Path = new WaypointPath(Ease.CubeOut, candynce.Position, new Vector2(9f, 0f));
			candynce.Path.Next(2f);
			yield return new WaitForPath(candynce);
			candynce.NoClip = false;
			
			// Each cycle swings and fires candynceSpecial01b, waits 2, plays the
			// candynceSpecial01a autofire for 2 and pauses it for 1; the checks between steps stop
			// the cycle at the first wait that ends with the phase over.
			candynce.SetAutoFire(0.1f, candynceSpecial01a, false, true);
			do
			{
				candynce.Swing();
				BulletManager.Fire(candynceSpecial01b, candynce);
				yield return BossWait[candynce, 2f];
				if (candynce.IsPhaseComplete) break;

				candynce.PlayAutoFire();
				yield return BossWait[candynce, 2f];
				if (candynce.IsPhaseComplete) break;

				candynce.PauseAutoFire();
				yield return BossWait[candynce, 1f];
			} while (!candynce.IsPhaseComplete);

			
			// Phase 3
			Session.EndBossPhase(1);
			// Phase 3 shakes the camera and drops the boss background composite to 0 at once, with
			// no fade.
			Session.Scene.MainCamera.SetQuake(8f, 5f);
			Session.Scene.BossBgComposite.Amount = 0f;
			Session.SetBossPhase(candy01, 30f);
			candynce.NoClip = true;
			candynce.Path = new WaypointPath(Ease.CubeOut, candynce.Position, new Vector2(9f, 0f));
			candynce.Path.Next(2f);
			yield return new WaitForPath(candynce);
			candynce.NoClip = false;
			
			// Random moves between (9.5, -1) and (10.5, 1); move time and each wait are 2 + (1 -
			// Rank), so Rank 0 gives 3 seconds and Rank 1 gives 2, alternating candynceBasic01 and
			// candynceBasic02.
			candynce.Path = new RandomPath(candynce.Position, new Vector2(9.5f, -1f), new Vector2(10.5f, 1f), Ease.SineOut);
			do
			{
				BulletManager.Fire(candynceBasic01, candynce);
				candynce.Path.Next(2f + (1f - Session.Rank));
				yield return BossWait[candynce, 2f + (1f - Session.Rank)];
				if (candynce.IsPhaseComplete) break;

				BulletManager.Fire(candynceBasic02, candynce);
				yield return BossWait[candynce, 2f + (1f - Session.Rank)];
			} while (!candynce.IsPhaseComplete);

			// Phase 4
			Session.EndBossPhase();
			background.Add(new Interpolator(2f, Ease.QuadIn, i => Session.Scene.BossBgComposite.Amount = i.Value));
			Session.SetBossPhase(candy02, 60f, true);
			candynce.NoClip = true;
			candynce.Path = new WaypointPath(Ease.CubeOut, candynce.Position, new Vector2(9f, 0f));
			candynce.Path.Next(2f);
			yield return new WaitForPath(candynce);
			candynce.NoClip = false;
			
			// Fixed six-point zigzag used for the sweep; the same instance is reused every cycle
			// of phase 4.
			var pathA = new WaypointPath(Ease.Linear, new Vector2(8.32f, -2.54f), new Vector2(9.32f, 2.79f), new Vector2(9.12f, -2.06f), new Vector2(8.49f, 2.48f), new Vector2(9.9f, -2.33f), new Vector2(10.38f, 2.67f));
			// Autofire interval term is 0.1 + (1 - Rank) * 0.26, so Rank 1 gives 0.1 and Rank 0
			// gives 0.36.
			candynce.SetAutoFire(0.1f + (1f - Session.Rank) * 0.26f, candynceSpecial02c, false, false);
			do
			{
				candynce.Swing();
				BulletManager.Fire(candynceSpecial02b, candynce);
				yield return BossWait[candynce, 3f];
				if (candynce.IsPhaseComplete) break;

				candynce.Swing();
				BulletManager.Fire(candynceSpecial02b, candynce);
				yield return BossWait[candynce, 3f];
				if (candynce.IsPhaseComplete) break;

				// Moves her first to pathA's first waypoint, (8.32, -2.54), so the sweep starts
				// where pathA begins.
				candynce.Path = new WaypointPath(Ease.CubeOut, candynce.Position, new Vector2(8.32f, -2.54f));
				candynce.Path.Next(2f);
				yield return BossWait[candynce, 2f];
				if (candynce.IsPhaseComplete) break;

				BulletManager.Fire(candynceSpecial02a, candynce);
				candynce.Path = pathA;
				// pathA is reused, so it is reset before the inner loop, whose exit test is
				// Path.IsComplete.
				pathA.Reset();
				candynce.PlayAutoFire();
				// Steps along pathA half a second at a time, firing candynceSpecial02a after each
				// step while the autofire runs; the outer check after the loop ends the cycle if
				// the phase finished mid-sweep.
				while (!candynce.IsPhaseComplete && !candynce.Path.IsComplete)
				{
					candynce.Path.Next(0.5f);
					yield return BossWait[candynce, 0.5f];
					if (candynce.IsPhaseComplete) break;
					BulletManager.Fire(candynceSpecial02a, candynce);
				}
				if (candynce.IsPhaseComplete) break;

				// After the sweep the autofire is paused and she returns to (10, 0) over 2
				// seconds.
				candynce.PauseAutoFire();
				candynce.Path = new WaypointPath(Ease.CubeOut, candynce.Position, new Vector2(10f, 0f));
				candynce.Path.Next(2f);
				yield return BossWait[candynce, 2f];
			} while (!candynce.IsPhaseComplete);

			// Phase 5 (final)
			Session.EndBossPhase(1);
			Session.Scene.MainCamera.SetQuake(8f, 5f);
			Session.SetBossPhase(candy02, 60f, true);
			candynce.NoClip = true;
			candynce.Path = new WaypointPath(Ease.CubeOut, candynce.Position, new Vector2(10f, 0f));
			candynce.Path.Next(2f);
			yield return new WaitForPath(candynce);
			candynce.NoClip = false;
			// Phase 5 follows the player vertically from her recentred position at (10, 0), moving
			// every 3 seconds between candynceSpecial03a volleys.
			candynce.Path = new FollowPathVertical(candynce.Position, Session.Player, 10f, Ease.SineOut);
			do
			{
				candynce.Swing();
				BulletManager.Fire(candynceSpecial03a, candynce);
				yield return BossWait[candynce, 2f];
				if (candynce.IsPhaseComplete) break;

				candynce.Path.Next(3f);
				yield return BossWait[candynce, 3f];
			} while (!candynce.IsPhaseComplete);
			
			// Killed Candynce
			Session.EndBossPhase(1);
			Session.EndBoss();
			// Trial mode ends with the demo win dialogue, forced, then a fade out; the battle is
			// closed only after the 3-second wait.
			if (AeternumGame.IsTrialMode)
			{
				Session.SetBossDummy();
				
				yield return Wait[2f];

				Session.ForceShowDialogue(dialogueCandynceDemoWin);
				yield return null;
				
				Session.Scene.FadeOut();
				yield return Wait[3f];
				
				Session.EndBossBattle();
			}
			else
			{
				// Full game: shake, clear the composite, show the win dialogue with the
				// Stage01Talk argument, send her off to (12, 5), then close the battle before
				// fading out.
				Session.Scene.MainCamera.SetQuake(8f, 5f);
				Session.Scene.BossBgComposite.Amount = 0f;

				Vector2 candynceP06 = new Vector2(12f, 5f);
				Session.SetBossDummy();
				
				yield return Wait[2f];

				Session.ShowDialogue(dialogueCandynceWin, "Stage01Talk");
				yield return null;
				candynce.Path = new WaypointPath(Ease.CubeOut, candynce.Position, candynceP06);
				candynce.Path.Next(4f);
				yield return new WaitForPath(candynce);

				Session.EndBossBattle();
				yield return Wait[1f];
				Session.Scene.FadeOut();
				yield return Wait[3f];
			}
		}
	}
}
