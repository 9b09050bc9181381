/*
 * Runs the second stage of a shooter game. The constructor loads every texture, bullet definition
 * and dialogue up front and builds the scrolling background. Script is a coroutine that the engine
 * steps through, and each yielded instruction pauses it for a number of seconds, for a path, or
 * for a boss wait. The script plays an intro, then timed waves of orbs, cats and corgis, then a
 * three-phase fight with Jeanette, more waves, and a six-phase fight with Millicent, and then
 * fades out. Each boss background is built in the constructor, added to the scene only when its
 * fight starts, and removed when that fight ends. Two nested Command classes run beside the
 * script, one for a homing sigil and one for the phase-four orbs; each hooks its target's
 * NotifyRemoved in its constructor and unhooks it in Dispose.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Game;
using IxteTia.Escapement.Rendering;
using IxteTia.Escapement.Scripting;
using IxteTia.Escapement.Utility;
using IxteTia.Escapement.Audio;
using MathHelper = Microsoft.Xna.Framework.MathHelper;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Color = Microsoft.Xna.Framework.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// The constructor does all loading and entity setup, so Script only adds prepared objects to
    /// the scene, spawns enemies and waits.
    /// </summary>
    class Stage02 : Stage
    {
        #region Constants
        /// <summary>
        /// Hit points passed to Session.AddEnemy for each minion type. Sigils and the phase-four
        /// orbs are spawned with a literal 1 instead.
        /// </summary>
        const int catHealth = 10;
        const int corgiHealth = 300;
        const int orbHealth = 40;
        #endregion

        #region Members
        /// <summary>
        /// A single WaitForSeconds is indexed with a duration each time the script pauses, for
        /// example Wait[4.0f]. BossWait is indexed with a boss and a duration. Every boss loop
        /// checks IsPhaseComplete right after a BossWait, so a phase ends at the first check after
        /// a wait returns.
        /// </summary>
        WaitForSeconds Wait;
        BossPhaseWait BossWait;

        // Boss entities
        Jeanette jeanette;
        /// <summary>
        /// Transition texture passed to Session.StartBossBattle when Jeanette's fight begins.
        /// </summary>
        private Texture2D jeanetteSwipe;

        // Jeanette background entities
        Entity jeanetteBackground;
        /// <summary>
        /// The sprites are kept as fields, separate from their entity, because the fight start also
        /// adds each one to the scene's OverlayLayer.
        /// </summary>
        Sprite jeanetteBg;
        ScrollingSprite jeanetteOverlay;

        /// <summary>
        /// Millicent gets a start position here. Her entrance path is set again from (14, 0.5) when
        /// her fight starts.
        /// </summary>
        Millicent millicent;
        /// <summary>
        /// Transition texture passed to Session.StartBossBattle for Millicent's fight.
        /// </summary>
        private Texture2D millicentSwipe;

        // Millicent background entities
        Entity millicentBackground;
        /// <summary>
        /// Added to the scene's OverlayLayer when Millicent's fight begins, as with Jeanette's
        /// sprites.
        /// </summary>
        Sprite millicentBg;
        ScrollingSprite millicentOverlay;

        // Main background entities
        Entity background;
        /// <summary>
        /// Each of these sprites is attached to the background entity and also registered with the
        /// scene's BackgroundLayer. The layers are registered in this order: sky, small clouds, big
        /// clouds, hallway, first mist, pillar, second mist.
        /// </summary>
        Sprite bgSky;
        ScrollingSprite bgClouds1; // big clouds
        ScrollingSprite bgClouds2; // small clouds
        /// <summary>
        /// The hallway, pillar and both mists use LinearWrap, so their textures tile rather than
        /// clamp at the edges.
        /// </summary>
        ScrollingSprite bgHallway;
        ScrollingSprite bgPillar;
        ScrollingSprite bgMist1;
        ScrollingSprite bgMist2;

        // Bullet definitions
        BulletDefinition orbSpray;
        BulletDefinition orbRevenge;
        BulletDefinition minionCat01;
        /// <summary>
        /// Fired by all three corgi spawns, the single corgis and the pair.
        /// </summary>
        BulletDefinition corgiSpread;
        BulletDefinition jeanetteBasic01a;
        BulletDefinition jeanetteSpecial01a;
        BulletDefinition jeanetteSpecial01b;
        BulletDefinition jeanetteSpecial02a;
        BulletDefinition jeanetteSpecial02b;
        /// <summary>
        /// Millicent's three basic patterns: 01 is her auto-fire in phases 1 and 3, 02 is fired
        /// once per loop pass in phases 1, 3 and 4, and 03 is her auto-fire in phase 2.
        /// </summary>
        BulletDefinition millicentBasic01;
        BulletDefinition millicentBasic02;
        BulletDefinition millicentBasic03;
        BulletDefinition millicentSpecial02a;
        BulletDefinition millicentSpecial02b;
        BulletDefinition millicentSpecial04a;

        // Dialogues
        Dialogue dialogueStage02Begin;
        Dialogue dialogueJeanetteMeet;
        Dialogue dialogueJeanetteWin;
        Dialogue dialogueJeanetteLose;
        Dialogue dialogueMillicentMeet;
        Dialogue dialogueMillicentWin;
        Dialogue dialogueMillicentLose;
        #endregion

        #region Constructors
        /// <summary>
        /// Loads everything in a fixed order: boss assets, bullet definitions, background textures
        /// and sprites, then dialogues. After a GC.Collect it starts the background scrolling.
        /// </summary>
        public Stage02()
        {
            // Stops whatever music is playing while the stage is built. The stage's own cue starts
            // only when Script begins.
            AudioManager.StopMusic();

            // These two wait objects are reused by every pause in Script rather than built per
            // pause.
            Wait = new WaitForSeconds();
            BossWait = new BossPhaseWait();

            // Jeanette's background entity is built here but not added to the scene. Script adds
            // it when her fight starts and calls RemoveSelf on it when the fight ends.
            jeanette = new Jeanette();
            jeanetteSwipe = content.Load<Texture2D>("Textures\\Transitions\\windswept");
            jeanetteBackground = new Entity();
            // Placed 180 units down and drawn at twice its size.
            jeanetteBackground.Add(jeanetteBg = new Sprite(content.Load<Texture2D>("Textures\\Backgrounds\\jeanette"), new Vector2(0, 180)) {
                Scale = new Vector2(2f)
            });
            // Origin (640, 360) is the centre of the 1280×720 source rectangle. LinearWrap lets
            // that rectangle tile as it scrolls 0.75 per step along X only. Multiplying the dark
            // blue color by 0.8 scales its alpha too, from 255 to about 204, so the overlay is
            // partly see-through.
            jeanetteBackground.Add(jeanetteOverlay = new ScrollingSprite(content.Load<Texture2D>("Textures\\Backgrounds\\cranberry")) {
                Position = Global.PixelsToMeters(960, 0),
                Scale = new Vector2(2f),
                Color = new Color(10, 16, 50) * 0.8f,
                Origin = new Vector2(640f, 360f),
                SourceRectangle = new Rectangle(0, 0, 1280, 720),
                SamplerState = SamplerState.LinearWrap,
                ScrollRate = new Vector2(0.75f, 0f)
            });

            // Millicent's start position here is (13.5, 2).
            millicent = new Millicent(new Vector2(13.5f, 2));
            millicentSwipe = content.Load<Texture2D>("Textures\\Transitions\\boxswipe2");
            millicentBackground = new Entity();
            // Built the same way as Jeanette's backdrop: 180 units down, scaled by two.
            millicentBackground.Add(millicentBg = new Sprite(content.Load<Texture2D>("Textures\\Backgrounds\\millicent"), new Vector2(0, 180)) {
                Scale = new Vector2(2f)
            });
            // Origin (0, 468) is the left edge at half the 936-pixel source height. ScrollRate
            // (-1, 0.25) moves the hexagon texture diagonally. Multiply blending tints whatever
            // lies underneath with MediumPurple.
            millicentBackground.Add(millicentOverlay = new ScrollingSprite(content.Load<Texture2D>("Textures\\Backgrounds\\hexagon")) {
                Color = Color.MediumPurple,
                ScrollRate = new Vector2(-1f, 0.25f),
                SourceRectangle = new Rectangle(0, 0, 1344, 936),
                Origin = new Vector2(0, 468f),
                BlendState = BlendStates.Multiply,
                SamplerState = SamplerState.LinearWrap
            });

            // Load bullet definitions

            orbSpray = content.Load<BulletDefinition>("Bullets\\Stage02\\OrbSpray");
            orbRevenge = content.Load<BulletDefinition>("Bullets\\Stage02\\OrbRevenge01");
            minionCat01 = content.Load<BulletDefinition>("Bullets\\Stage02\\Stage02MinionCat01");
            corgiSpread = content.Load<BulletDefinition>("Bullets\\Stage02\\Stage02CorgiSpread");
            jeanetteBasic01a = content.Load<BulletDefinition>("Bullets\\Stage02\\JeanetteBasic01a");
            jeanetteSpecial01a = content.Load<BulletDefinition>("Bullets\\Stage02\\JeanetteSpecial01a");
            jeanetteSpecial01b = content.Load<BulletDefinition>("Bullets\\Stage02\\JeanetteSpecial01b");
            jeanetteSpecial02a = content.Load<BulletDefinition>("Bullets\\Stage02\\JeanetteSpecial02a");
            jeanetteSpecial02b = content.Load<BulletDefinition>("Bullets\\Stage02\\JeanetteSpecial02b");
            millicentBasic01 = content.Load<BulletDefinition>("Bullets\\Stage02\\MillicentBasic01");
            millicentBasic02 = content.Load<BulletDefinition>("Bullets\\Stage02\\MillicentBasic02");
            millicentBasic03 = content.Load<BulletDefinition>("Bullets\\Stage02\\MillicentBasic03");
            millicentSpecial02a = content.Load<BulletDefinition>("Bullets\\Stage02\\MillicentSpecial02a");
            millicentSpecial02b = content.Load<BulletDefinition>("Bullets\\Stage02\\MillicentSpecial02b");
            millicentSpecial04a = content.Load<BulletDefinition>("Bullets\\Stage02\\MillicentSpecial04a");

            // Load background textures

            var textureBgSky = content.Load<Texture2D>("Textures\\Backgrounds\\sky01");
            var textureBgClouds1 = content.Load<Texture2D>("Textures\\Backgrounds\\clouds01");
            var textureBgClouds2 = content.Load<Texture2D>("Textures\\Backgrounds\\clouds02");
            var textureBgHallway = content.Load<Texture2D>("Textures\\Backgrounds\\hallway");
            var textureBgPillar = content.Load<Texture2D>("Textures\\Backgrounds\\pillar01");
            var textureBgMist1 = content.Load<Texture2D>("Textures\\Backgrounds\\mist01");
            var textureBgMist2 = content.Load<Texture2D>("Textures\\Backgrounds\\mist02");

            // Unlike the boss backgrounds, the main background goes into the scene at once.
            // Scene.Add returns the entity it was given, which is how the field gets filled.
            background = Session.Scene.Add(new Entity());

            // The sky uses PointClamp and sits 360 units down, the same offset as the big clouds,
            // hallway and pillar.
            background.Add(bgSky = new Sprite(textureBgSky, new Vector2(0, 180 * 2)) {
                SamplerState = SamplerState.PointClamp
            });
            // Registering with BackgroundLayer is separate from attaching the sprite to the
            // entity. Every layer below repeats both steps.
            Session.Scene.BackgroundLayer.Add(bgSky);

            // The small clouds are shifted 110 pixels up and have the lowest Multiplier of all the
            // layers, 0.02.
            background.Add(bgClouds2 = new ScrollingSprite(textureBgClouds2) {
                Position = Global.PixelsToMeters(0, -110),
                Multiplier = 0.02f
            });
            Session.Scene.BackgroundLayer.Add(bgClouds2);

            // The big clouds have a Multiplier of 0.04, double that of the small clouds.
            background.Add(bgClouds1 = new ScrollingSprite(textureBgClouds1, new Vector2(0, 180 * 2)) {
                Multiplier = 0.04f
            });
            Session.Scene.BackgroundLayer.Add(bgClouds1);

            // Multiplier values rise toward the front layers: hallway 0.5, pillar 0.75, first mist
            // 0.9, second mist 1.
            background.Add(bgHallway = new ScrollingSprite(textureBgHallway, new Vector2(0, 180 * 2)) {
                SamplerState = SamplerState.LinearWrap,
                Multiplier = 0.5f
            });
            Session.Scene.BackgroundLayer.Add(bgHallway);

            // Both mists are white scaled to 0.4 and blended additively, so each adds at most 40%
            // brightness. They sit 360 pixels down and differ only in their Multiplier.
            background.Add(bgMist1 = new ScrollingSprite(textureBgMist1, new Vector2(0, 220)) {
                Color = Color.White * 0.4f,
                BlendState = BlendState.Additive,
                SamplerState = SamplerState.LinearWrap,
                Position = Global.PixelsToMeters(0, 360),
                Multiplier = 0.9f
            });
            Session.Scene.BackgroundLayer.Add(bgMist1);

            background.Add(bgPillar = new ScrollingSprite(textureBgPillar, new Vector2(0, 180 * 2)) {
                SamplerState = SamplerState.LinearWrap,
                Multiplier = 0.75f
            });
            Session.Scene.BackgroundLayer.Add(bgPillar);

            background.Add(bgMist2 = new ScrollingSprite(textureBgMist2, new Vector2(0, 220)) {
                Color = Color.White * 0.4f,
                BlendState = BlendState.Additive,
                SamplerState = SamplerState.LinearWrap,
                Position = Global.PixelsToMeters(0, 360),
                Multiplier = 1f
            });
            Session.Scene.BackgroundLayer.Add(bgMist2);

            // Load dialogues

            dialogueStage02Begin = content.Load<Dialogue>("Dialogues\\stage02-begin");
            // The Meet, Win and Lose dialogues for both bosses are loaded here with the stage's
            // opening dialogue, so no loading happens during the fights.
            dialogueJeanetteMeet = content.Load<Dialogue>("Dialogues\\stage02-jeanette-meet");
            dialogueJeanetteWin = content.Load<Dialogue>("Dialogues\\stage02-jeanette-win");
            dialogueJeanetteLose = content.Load<Dialogue>("Dialogues\\stage02-jeanette-lose");
            dialogueMillicentMeet = content.Load<Dialogue>("Dialogues\\stage02-millicent-meet");
            dialogueMillicentWin = content.Load<Dialogue>("Dialogues\\stage02-millicent-win");
            dialogueMillicentLose = content.Load<Dialogue>("Dialogues\\stage02-millicent-lose");

            // Reclaim memory in preparation for the next session

            GC.Collect();

            // Scrolling starts only after all seven layers are attached to the background entity,
            // at a rate of 0.2 along X.
            SetScroll(background, new Vector2(0.2f, 0f));
        }
        #endregion

        /// <summary>
        /// Each yield returns an instruction: Wait[...] for seconds, BossWait[...] for a boss,
        /// WaitForPath for a movement, or null. Boss phases follow a fixed pattern: SetBossPhase, a
        /// glide to (9, 0) with NoClip on, then a loop until IsPhaseComplete, then EndBossPhase.
        /// Enemy behaviors started with ScriptManager.Execute run alongside this coroutine, so the
        /// script carries on without waiting for them.
        /// </summary>
        public override IEnumerator<IInstruction> Script()
        {
            // Intro phase

            AudioManager.PlayCue("Stage02");

            // A four-second wait follows the fade-in before the opening dialogue.
            Session.Scene.FadeIn();
            yield return Wait[4.0f];

            Session.ShowDialogue(dialogueStage02Begin);
            // Yielding null straight after ShowDialogue hands control back to the script runner
            // before the HUD stage number is set.
            yield return null;

            // Sets the HUD stage number, then waits four seconds before the first enemy.
            HudLayer.SetStage(2);
            yield return Wait[4.0f];

            // This array is reused: six waypoints for the first orb, then two start points for the
            // chasing pair.
            Vector2[] waypoint;

            // Spawn the orb.
            waypoint = new Vector2[6];

            // The orb enters at (10.5, 1), jitters within about 0.3 units of (10, 0), and leaves
            // at (10.5, -1). Entries 0 to 4 make the jitter and entry 5 is the exit.
            waypoint[0] = new Vector2(10.5f, +1.0f);
            waypoint[1] = new Vector2(10.0f, +0.0f);
            waypoint[2] = new Vector2(10.2f, +0.1f);
            waypoint[3] = new Vector2(10.1f, -0.2f);
            waypoint[4] = new Vector2( 9.9f, +0.0f);

            waypoint[5] = new Vector2(10.5f, -1.0f);

            // AddEnemy takes the hit points and a path and returns the spawned enemy so it can be
            // configured further.
            Enemy orb1 = Session.AddEnemy<MillicentOrb>(orbHealth, new WaypointPath(Ease.SineInOut, waypoint));

            // Every orb spawned in this stage gets orbRevenge as its RevengeBullet.
            orb1.RevengeBullet = orbRevenge;
            // The period shrinks as Rank rises: 0.1 + (1 - Rank) * 0.08 gives 0.18 at Rank 0 and
            // 0.1 at Rank 1. The same (1 - Rank) pattern sets every rank-dependent rate in this
            // method.
            Session.ScriptManager.Execute(new Behavior4(orb1, warmup: 2f, chargeup: 2f, hold: 0.5f, period: 0.1f + (1f - Session.Rank) * 0.08f, shot: orbSpray));

            yield return Wait[5.0f];

            // Six middle Y values, symmetric about zero and skipping the centre line.
            float[] catOffset = new float[] { -0.75f, -0.5f, -0.3f, 0.3f, 0.5f, 0.75f };

            // Entry and exit Y spread evenly from -3 to 3: i / 5 * 6 - 3 gives -3, -1.8, -0.6,
            // 0.6, 1.8 and 3. The float cast matters, because integer division would put every cat
            // but the last at -3. The middle Y is the offset times 3, so it runs from -2.25 to
            // 2.25.
            for (int i = 0; i < catOffset.Length; i++)
            {
                // Spawn the cats.
                var cat = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.SineInOut,
                    new Vector2(14.0f, ((float)i / (catOffset.Length - 1)) * 6f - 3f),
                    new Vector2(11.0f, (catOffset[i]) * 3f),
                    new Vector2(14.0f, ((float)i / (catOffset.Length - 1)) * 6f - 3f)));

                // Start the cat behavior.
                Session.ScriptManager.Execute(new Behavior1(cat, charge: 1f + i % 2 / 2f, rate: 3f, speed: 3f, hold: 6f, shot: minionCat01));
            }

            yield return Wait[6.0f];

            // Two chasing orbs start at (10, -2) and (10, 2), each on a ChasePath that takes the
            // player and 0.5.
            waypoint = new Vector2[] {
                new Vector2(10f, -2f),
                new Vector2(10f, +2f),
            };

            for (int i = 0; i < waypoint.Length; i++)
            {
                // Spawn chasing orbs.
                Enemy orb2 = Session.AddEnemy<MillicentOrb>(orbHealth,
                    new ChasePath(waypoint[i], Session.Player, 0.5f));

                orb2.RevengeBullet = orbRevenge;
                // The four unnamed arguments are passed to Behavior2 by position. The named period
                // gives 0.35 at Rank 0 and 0.15 at Rank 1.
                Session.ScriptManager.Execute(new Behavior2(
                    orb2, 10f, 2f, 1f, 1f, period: 0.15f + (1f - Session.Rank) * 0.2f, shot: orbSpray));
            }

            yield return Wait[4.0f];

            // Spawn the corgi.
            var corgi = Session.AddEnemy<TechnoCorgi>(
                corgiHealth, new WaypointPath(Ease.SineInOut,
                new Vector2(15f, 0f),
                new Vector2(9f, 0f),
                new Vector2(15f, 0f)));

            // -π/12 radians is -15 degrees. The same starting angle is set on every corgi in the
            // stage.
            corgi.BulletDirectionPrevious = -(float)Math.PI / 12f;

            // The corgi's period runs from 0.15 at Rank 0 down to 0.05 at Rank 1.
            Session.ScriptManager.Execute(
                new Behavior4(corgi, warmup: 1f, chargeup: 1.5f, hold: 4f, period: 0.05f + (1f - Session.Rank) * 0.1f, shot: corgiSpread));

            yield return Wait[10.0f];

            // A row of orbs, one after another

            Vector2[] orbPath = new Vector2[] {
                new Vector2(9.0f, -2.0f),
                new Vector2(8.0f,  1.2f),
                new Vector2(9.4f, -0.5f),
                new Vector2(9.5f,  1.8f),
                new Vector2(8.2f, -1.7f)
            };

            // The 0.8-second wait sits at the top of the loop, so the first orb also appears 0.8
            // seconds after the previous wait, and the five are spaced 0.8 seconds apart.
            for (int i = 0; i < orbPath.Length; i++)
            {
                yield return Wait[0.8f];

                // Seven waypoints circle the anchor. For the anchor (9, -2) the orb enters at
                // (9.3, -1.7), wobbles within 0.1 of the anchor, and leaves at (9.3, -2.3).
                Enemy orb = Session.AddEnemy<MillicentOrb>(orbHealth,
                    new WaypointPath(
                        Ease.SineInOut,
                        orbPath[i] + new Vector2(+0.3f, +0.3f),
                        orbPath[i] + new Vector2(-0.1f, +0.1f),
                        orbPath[i] + new Vector2(+0.1f, -0.1f),
                        orbPath[i],
                        orbPath[i] + new Vector2(+0.1f, +0.1f),
                        orbPath[i] + new Vector2(-0.1f, -0.1f),
                        orbPath[i] + new Vector2(+0.3f, -0.3f)));

                orb.RevengeBullet = orbRevenge;
                // hold is 0 here, where the first orb had 0.5. The period runs from 0.3 at Rank 0
                // down to 0.1 at Rank 1.
                Session.ScriptManager.Execute(new Behavior4(
                    orb, warmup: 2f, chargeup: 2f, hold: 0f, period: 0.1f + (1f - Session.Rank) * 0.2f, shot: orbSpray));
            }

            yield return Wait[1.0f];

            // Another wave of cats

            Vector2[] catTopOffset = new Vector2[] {
                new Vector2(10f, -2.8f),
                new Vector2(9.6f, -2.5f),
                new Vector2(11.1f, -2.4f),
                new Vector2(10.4f, -1.9f),
                new Vector2(11f, -2.5f),
                new Vector2(11.8f, -2.2f),
                new Vector2(10.2f, -1.9f),
                new Vector2(10.7f, -2.0f),
                new Vector2(11.2f, -1.5f),
                new Vector2(10.9f, -2.1f),
                new Vector2(9.9f, -1.8f),
                new Vector2(10.1f, -1.3f),
                new Vector2(11.3f, -1.4f),
                new Vector2(9.8f, -1.1f),
                new Vector2(10.8f, -1.2f),
                new Vector2(11.3f, -1.4f),
                new Vector2(10.3f, -1.8f),
                new Vector2(10.1f, -1f),
                new Vector2(11.1f, -1.1f),
                new Vector2(10.5f, -0.8f)
            };

            // Twenty cats drop from Y = -5 through their point to Y = +5, all spawned in the same
            // step. charge is 1 + i / 5f, a float division, so it climbs from 1 for the first cat
            // to 4.8 for the twentieth.
            for (int i = 0; i < catTopOffset.Length; i++)
            {
                var cat1 = Session.AddEnemy<MajinNekoRed>(catHealth,
                    new WaypointPath(Ease.SineInOut, new Vector2(catTopOffset[i].X, -5f), catTopOffset[i], new Vector2(catTopOffset[i].X, +5f)));
                Session.ScriptManager.Execute(new Behavior1(cat1, charge: 1f + i / 5f, rate: 1.5f, speed: 3f, hold: 3f, shot: minionCat01));
            }

            // Same X values as the top wave with each Y sign flipped. These cats travel the other
            // way, from +5 to -5.
            Vector2[] catBottomOffset = new Vector2[] {
                new Vector2(10f, +2.8f),
                new Vector2(9.6f, + 2.5f),
                new Vector2(11.1f, + 2.4f),
                new Vector2(10.4f, + 1.9f),
                new Vector2(11f, + 2.5f),
                new Vector2(11.8f, + 2.2f),
                new Vector2(10.2f, + 1.9f),
                new Vector2(10.7f, + 2.0f),
                new Vector2(11.2f, + 1.5f),
                new Vector2(10.9f, + 2.1f),
                new Vector2(9.9f, + 1.8f),
                new Vector2(10.1f, + 1.3f),
                new Vector2(11.3f, + 1.4f),
                new Vector2(9.8f, + 1.1f),
                new Vector2(10.8f, + 1.2f),
                new Vector2(11.3f, + 1.4f),
                new Vector2(10.3f, + 1.8f),
                new Vector2(10.1f, + 1f),
                new Vector2(11.1f, + 1.1f),
                new Vector2(10.5f, + 0.8f)
            };

            for (int i = 0; i < catBottomOffset.Length; i++)
            {
                var cat2 = Session.AddEnemy<MajinNekoRed>(catHealth,
                    new WaypointPath(Ease.SineInOut, new Vector2(catBottomOffset[i].X, +5f), catBottomOffset[i], new Vector2(catBottomOffset[i].X, -5f)));
                // Apart from direction, the only difference from the top wave is rate 3, where the
                // top wave used 1.5.
                Session.ScriptManager.Execute(new Behavior1(cat2, charge: 1f + i / 5f, rate: 3f, speed: 3f, hold: 3f, shot: minionCat01));
            }

            yield return Wait[10.0f];

            // Another wave of orbs

            Vector2[] orbChasePos = new Vector2[] {
                new Vector2(10.6f, -3.0f),
                new Vector2(11.1f, +2.8f),
                new Vector2(11.8f, -1.7f),
                new Vector2(10.9f, +1.5f),
                new Vector2(11.6f, -2.4f),
                new Vector2(10.6f, -1.9f),
                new Vector2(10.5f, +2.3f),
                new Vector2(11.3f, +2.6f)
            };

            // Eight chasing orbs appear 0.8 seconds apart, each from its own start point. The
            // period range is narrower than for the first pair: 0.25 at Rank 0 down to 0.15 at
            // Rank 1.
            for (int i = 0; i < orbChasePos.Length; i++)
            {
                yield return Wait[0.8f];

                var chaseOrb = Session.AddEnemy<MillicentOrb>(orbHealth,
                    new ChasePath(orbChasePos[i], Session.Player, 0.5f));

                chaseOrb.RevengeBullet = orbRevenge;
                Session.ScriptManager.Execute(new Behavior2(
                    chaseOrb, 10f, 2f, 1f, 1f, period: 0.15f + (1f - Session.Rank) * 0.1f, shot: orbSpray));
            }

            yield return Wait[3.0f];

            // Sacrificial corgi...

            var corgi3 = Session.AddEnemy<TechnoCorgi>(
                corgiHealth, new WaypointPath(Ease.SineInOut,
                new Vector2[] {
                    new Vector2(15f, 0f),
                    new Vector2(9f, 0f),
                    new Vector2(15f, 0f)
                }));

            // Same setup as the first corgi; only the path is built from an array instead of
            // separate points.
            corgi3.BulletDirectionPrevious = -(float)Math.PI / 12f;
            Session.ScriptManager.Execute(
                new Behavior4(corgi3, warmup: 1f, chargeup: 1.5f, hold: 4f, period: 0.05f + (1f - Session.Rank) * 0.1f, shot: corgiSpread));

            // The twelve-second wait lets this last corgi play out before the boss starts.
            yield return Wait[12f];

            // And then switch the background over to the main boss stage

            const int PHASE_HEALTH1 = 2000;
            // PHASE_HEALTH1 is used for Jeanette's phase 1, and PHASE_HEALTH2 for both phase 2 and
            // phase 3.
            const int PHASE_HEALTH2 = 3500;

            // Remove stray bullets, install the Boss Background and start the boss battle
            BulletManager.Clear(Owner.Enemy, false);
            // The entity goes into the scene, and its two sprites are registered with OverlayLayer
            // on their own, matching how the main background registers with BackgroundLayer.
            Session.Scene.Add(jeanetteBackground);
            Session.Scene.OverlayLayer.Add(jeanetteBg);
            Session.Scene.OverlayLayer.Add(jeanetteOverlay);

            // The fight starts with the swipe transition. SetBossDummy is called before the boss
            // becomes fightable, and called again after each fight's last phase.
            Session.StartBossBattle(jeanette, jeanetteSwipe);
            Session.SetBossDummy();

            // The two-second glide in from (14, 0.5) matches the two-second wait that follows.
            jeanette.Path = new WaypointPath(Ease.SineInOut, new Vector2(14f, 0.5f), new Vector2(9f, 0f));
            jeanette.Path.Next(2f);
            yield return Wait[2f];

            Session.ShowDialogue(dialogueJeanetteMeet);
            yield return null;

            // Only after the meeting dialogue is the boss named, given her Lose dialogue, and
            // given phase-1 health.
            Session.EndBossPhase(false);
            Session.BeginBoss("Jeanette", dialogueJeanetteLose);
            Session.SetBossPhase(PHASE_HEALTH1, 30, false);

            // Movement
            jeanette.NoClip = true;
            // NoClip is on only for this glide back to (9, 0) and is turned off once WaitForPath
            // returns. Every later phase start repeats this.
            jeanette.Path = new WaypointPath(Ease.SineInOut, jeanette.Position, new Vector2(9, 0));
            jeanette.Path.Next(2);
            yield return new WaitForPath(jeanette);
            jeanette.NoClip = false;

            // The random walk stays inside the box from (9, -2) to (11, 2). The auto-fire interval
            // is 0.8 + (1 - Rank) * 0.6, which gives 1.4 at Rank 0 and 0.8 at Rank 1.
            jeanette.Path = new RandomWalkPath(jeanette.Position, new Vector2(9f, -2f), new Vector2(11f, 2f), 2f, Ease.SineInOut);
            jeanette.SetAutoFire(0.8f + (1f - Session.Rank) * 0.6f, jeanetteBasic01a, true, false);

            // Phase 1

            do
            {
                // Being a do-while, the loop takes at least one two-second step and four-second
                // wait even if the phase is already complete.
                jeanette.Path.Next(2);

                yield return BossWait[jeanette, 4];
            }
            while (!jeanette.IsPhaseComplete);

            // Phase 2

            Session.EndBossPhase(true);
            // The Interpolator is attached to the main background entity and writes its Value to
            // BossBgComposite.Amount over three seconds. Phase 3's end sets Amount back to 0
            // directly.
            background.Add(new Interpolator(3f, i => Session.Scene.BossBgComposite.Amount = i.Value));

            // The phase-2 health value (3500) and 60 are passed in, with true, where phase 1
            // passed false.
            Session.SetBossPhase(PHASE_HEALTH2, 60, true);
            jeanette.NoClip = true;
            jeanette.Path = new WaypointPath(Ease.SineInOut, jeanette.Position, new Vector2(9, 0));
            jeanette.Path.Next(2);
            yield return new WaitForPath(jeanette);
            jeanette.NoClip = false;

            // Spawn the sigils

            int numSigil = 3 + (int)Math.Floor(Session.Rank * 2f);
            // numSigil = 3 + floor(Rank * 2): Rank 0 gives 3, Rank 0.5 gives 4, Rank 1 gives 5.
            // The list is kept so the sigils can be killed when the phase ends.
            var jeanetteSigil = new List<JeanetteSigil>(numSigil);

            for (int i = 0; i < numSigil; i++)
            {
                // Spreads the sigils evenly from Y = -3 to 3. With three sigils they sit at -3, 0
                // and 3.
                float y = (float)i / (numSigil - 1) * 6f - 3;
                var sigil = Session.AddEnemy<JeanetteSigil>(1, new Vector2(12.5f, y));

                sigil.NoClip = true;
                // A four-second PingPong Interpolator drives each sigil through its own
                // SweepInterpolatorUpdate. Its fire interval runs from 1.0 at Rank 0 down to 0.3
                // at Rank 1.
                sigil.Add(new Interpolator(4f, InterpolatorMode.PingPong, sigil.SweepInterpolatorUpdate));
                sigil.SetAutoFire(0.3f + (1f - Session.Rank) * 0.7f, jeanetteSpecial01b, true, true);
                jeanetteSigil.Add(sigil);
            }

            // Each pass waits, checks for phase end, then fires one jeanetteSpecial01a, so no shot
            // follows the end of the phase.
            jeanette.Cast();
            while (true)
            {
                // healthN is the lower of the normalised boss time and the boss's health.
                float healthN = Math.Min(Session.BossTimeNormal, jeanette.HealthAmount);
                // The wait is 0.08 + (1 - Rank) * 0.5 + eased(healthN) * 0.5, floored at 0.01. At
                // Rank 1 an eased value of 1 gives 0.58 seconds and 0 gives 0.08, so shots come
                // faster as healthN falls.
                yield return BossWait[jeanette, Math.Max(0.01f, 0.08f + (1f - Session.Rank) * 0.5f + Easing.Transform(Ease.QuarticInOut, healthN) * 0.5f)];

                if (jeanette.IsPhaseComplete)
                {
                    break;
                }

                BulletManager.Fire(jeanetteSpecial01a, jeanette);
            }

            // The sigils are not killed by the phase ending, so each one in the list is killed
            // here.
            jeanette.Idle();
            foreach (var sigil in jeanetteSigil)
            {
                sigil.Kill();
            }

            // This EndBossPhase overload takes 2 and true. The camera quake (8, 6) after it is
            // repeated at every later phase break.
            Session.EndBossPhase(2, true);
            Session.Scene.MainCamera.SetQuake(8f, 6f);

            // Phase 3

            Session.SetBossPhase(PHASE_HEALTH2, 60, true);
            jeanette.NoClip = true;
            jeanette.Path = new WaypointPath(Ease.SineInOut, jeanette.Position, new Vector2(9, 0));
            // The glide back takes one second here instead of two. NoClip stays on through the
            // sigil spawn until the loop is about to start.
            jeanette.Path.Next(1);
            yield return new WaitForPath(jeanette);

            // Auto-fire is set up with false as the third flag, where phases 1 and 2 passed true.
            // The interval runs from 0.5 at Rank 0 down to 0.4 at Rank 1.
            jeanette.SetAutoFire(0.4f + (1f - Session.Rank) * 0.1f, jeanetteSpecial02a, false, true);
            jeanette.Cast();
            yield return Wait[0.5f];

            // The sigil spawns on Jeanette with a 1.5-second SpawnDuration, and the script waits
            // the same 1.5 seconds before it starts moving. Its fire interval runs from 0.2 at
            // Rank 0 down to 0.05 at Rank 1.
            var homingSigil = Session.AddEnemy<JeanetteSigil>(1, jeanette.Position);
            homingSigil.NoClip = true;
            homingSigil.SpawnDuration = 1.5f;
            homingSigil.SetAutoFire(0.05f + (1f - Session.Rank) * 0.15f, jeanetteSpecial02b, false, true);
            yield return Wait[1.5f];

            // rate 2 and wait 3 give the sigil a two-second glide onto the player followed by
            // three seconds of firing.
            var sigilBehavior = new JeanettePhase02SigilBehavior(homingSigil, 2f, 3f);

            // The sigil starts homing in
            Session.ScriptManager.Execute(sigilBehavior);

            jeanette.Idle();
            jeanette.NoClip = false;

            do
            {
                // Each cycle fires for three seconds and pauses for four, seven seconds in all. A
                // phase end caught after the firing half skips the pause.
                jeanette.PlayAutoFire();
                yield return BossWait[jeanette, 3f];

                if (jeanette.IsPhaseComplete)
                {
                    break;
                }

                jeanette.PauseAutoFire();
                yield return BossWait[jeanette, 4f];
            }
            while (!jeanette.IsPhaseComplete);

            jeanette.Idle();
            // The homing sigil is killed explicitly; its behavior leaves its loop once the sigil
            // reports dead or dying.
            homingSigil.Kill();

            Session.EndBossPhase(2, true);
            Session.EndBoss();

            Session.Scene.MainCamera.SetQuake(8f, 6f);
            // The boss background is cleared at once here rather than faded.
            Session.Scene.BossBgComposite.Amount = 0;

            Session.SetBossDummy();

            yield return Wait[2f];

            Session.ShowDialogue(dialogueJeanetteWin);
            yield return null;

            // After her win dialogue Jeanette leaves toward (10, -5), and the background comes out
            // only once that two-second path finishes.
            jeanette.Path = new WaypointPath(Ease.SineInOut, jeanette.Position, new Vector2(10f, -5f));
            jeanette.Path.Next(2f);
            yield return new WaitForPath(jeanette);

            Session.EndBossPhase(false);
            jeanetteBackground.RemoveSelf();

            // EndBossBattle closes the fight that StartBossBattle opened; the same sequence ends
            // Millicent's fight.
            Session.EndBossBattle();

            yield return Wait[1f];

            // Next boss: Millicent

            // Spawn a slew of cats and orbs...
            float[] tripleCatOffset = new float[] { -1f, -0.75f, -0.5f, -0.25f, 0f, 0.25f, 0.5f, 0.75f, 1f };

            // Nine cats, with entry Y from -3 to 3 in steps of 0.75 and middle Y from -3 to 3.
            // charge is i % 2 / 3f, so it alternates between 0 and about 0.33, sooner than the
            // earlier waves.
            for (int i = 0; i < tripleCatOffset.Length; i++)
            {
                // Spawn the cats.
                var cat = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.SineInOut,
                    new Vector2(14.0f, ((float)i / (tripleCatOffset.Length - 1)) * 6f - 3f),
                    new Vector2(11.0f, (tripleCatOffset[i]) * 3f),
                    new Vector2(14.0f, ((float)i / (tripleCatOffset.Length - 1)) * 6f - 3f)));

                Session.ScriptManager.Execute(new Behavior1(cat, charge: i % 2 / 3f, rate: 3f, speed: 3f, hold: 6f, shot: minionCat01));
            }

            yield return Wait[8.0f];

            // Four chasing orbs. The i == 2 check inserts a one-second wait, so they come in two
            // pairs one second apart.
            Vector2[] chaseWaypoint = new Vector2[]
            {
                new Vector2(9f, -3f),
                new Vector2(9f, +3f),
                new Vector2(10f, -2f),
                new Vector2(10f, +2f),
            };

            // Chasing orbs
            for (int i = 0; i < chaseWaypoint.Length; i++)
            {
                if (i == 2)
                {
                    yield return Wait[1f];
                }

                // Spawn chasing orbs.
                var orb2 = Session.AddEnemy<MillicentOrb>(orbHealth,
                    new ChasePath(chaseWaypoint[i], Session.Player, 0.5f));

                orb2.RevengeBullet = orbRevenge;
                Session.ScriptManager.Execute(new Behavior2(
                    orb2, 10.0f, 2.0f, 1.0f, 1.0f, 0.1f + (1f - Session.Rank) * 0.2f, shot: orbSpray));
            }

            yield return Wait[4f];

            // A stream of cats

            for (int i = 0; i < 15; i++)
            {
                // The array is rebuilt on each pass but has the same contents every time. All
                // fifteen cats share one zigzag from (12, 5) down to (9, -5) and spawn in the same
                // step.
                Vector2[] finalCatOffset = new Vector2[]
                {
                    new Vector2(12f, 5f),
                    new Vector2(10f, 3f),
                    new Vector2(11f, 1f),
                    new Vector2(10f, -1f),
                    new Vector2(11f, -3f),
                    new Vector2(9f, -5f),
                };

                var cat = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.SineInOut, finalCatOffset));
                // charge is 1 + i / 3f, from 1 up to about 5.67. linger is i / 15f * 4, from 0 up
                // to about 3.73, so later cats wait longer on both counts.
                Session.ScriptManager.Execute(new Behavior5(cat, charge: 1f + i / 3f, rate: 2f, linger: i / 15f * 4, shot: minionCat01));
            }

            yield return Wait[4f];

            // Spawn a pair of sacrificial corgis.
            float[] finalCorgiOffset = new float[] { -1.5f, 1.5f };

            // Two corgis stop at (9.5, -1.5) and (9.5, 1.5). Their period runs from 0.2 at Rank 0
            // down to 0.1 at Rank 1, slower than the single corgis.
            for (int i = 0; i < finalCorgiOffset.Length; i++)
            {
                var corgiPair = Session.AddEnemy<TechnoCorgi>(corgiHealth, new WaypointPath(Ease.SineInOut,
                    new Vector2(15f, 0f),
                    new Vector2(9.5f, finalCorgiOffset[i]),
                    new Vector2(15f, 0f)));

                corgiPair.BulletDirectionPrevious = -(float)Math.PI / 12f;
                Session.ScriptManager.Execute(
                    new Behavior4(corgiPair, warmup: 1f, chargeup: 1.5f, hold: 4f, period: 0.1f + (1f - Session.Rank) * 0.1f, shot: corgiSpread));
            }

            yield return Wait[8f];

            // Pairs of chasing orbs

            Vector2[] chaseWaypointPair = new Vector2[]
            {
                new Vector2(10f, -2f),
                new Vector2(9f, 2f),
                new Vector2(11f, -1.5f),
                new Vector2(10f, 2.2f),

                new Vector2(10f, -1.8f),
                new Vector2(11f, +2.5f),
                new Vector2(9f, -1.7f),
                new Vector2(10f, +2.2f),
            };

            // The wait comes before each even index, so the first pair also waits one second and
            // the four pairs arrive one second apart.
            for (int i = 0; i < chaseWaypointPair.Length; i++)
            {
                if (i % 2 == 0)
                {
                    yield return Wait[1f];
                }

                var chaseOrb = Session.AddEnemy<MillicentOrb>(orbHealth,
                    new ChasePath(chaseWaypointPair[i], Session.Player, 0.5f));

                chaseOrb.RevengeBullet = orbRevenge;
                Session.ScriptManager.Execute(new Behavior2(
                    chaseOrb, 10.0f, 2.0f, 1.0f, 1.0f, 0.1f + (1f - Session.Rank) * 0.2f, shot: orbSpray));
            }

            yield return Wait[2f];

            // Grand bullet spray.

            Vector2[] chaseWaypoint2 = new Vector2[]
            {
                new Vector2(11f, -0.2f),
                new Vector2(9f, + 0.5f),
                new Vector2(10.8f, -0.8f),
                new Vector2(8.5f, + 0.8f),
                new Vector2(9.6f, -1.2f),
                new Vector2(10.1f, + 0.6f),
                new Vector2(10.3f, -1.8f),
                new Vector2(10.6f, + 1f),
                new Vector2(11.3f, -2.1f),
                new Vector2(9.9f, + 1.4f),
                new Vector2(10.2f, -2.3f),
                new Vector2(11.6f, 2f),
                new Vector2(10.6f, -2.9f),
                new Vector2(9.9f, 2.4f),
                new Vector2(9.4f, -2.7f),
                new Vector2(11.3f, 1.2f),
                new Vector2(10.9f, -1.4f),
                new Vector2(11.1f, + 3.2f),
                new Vector2(10.7f, -3.1f),
                new Vector2(9.6f, 3f),
                new Vector2(11.2f, -3.3f),
                new Vector2(11.1f, + 3.4f),

                new Vector2(11f, -0.2f),
                new Vector2(9f, + 0.5f),
                new Vector2(10.8f, -0.8f),
                new Vector2(8.5f, + 0.8f),
                new Vector2(9.6f, -1.2f),
                new Vector2(10.1f, + 0.6f),
                new Vector2(10.3f, -1.8f),
                new Vector2(10.6f, + 1f),
                new Vector2(11.3f, -2.1f),
                new Vector2(9.9f, + 1.4f),
                new Vector2(10.5f, -3.6f),
                new Vector2(10.3f, + 3f),
                new Vector2(10.2f, -2.3f),
                new Vector2(11.6f, 2f),
                new Vector2(10.6f, -2.9f),
                new Vector2(9.9f, 2.4f),
                new Vector2(9.4f, -2.7f),
                new Vector2(11.1f, + 3.2f),
                new Vector2(10.7f, -3.1f),
                new Vector2(9.6f, 3f),
                new Vector2(11.2f, -3.3f),
                new Vector2(11.1f, + 3.4f)
            };

            // Forty-four cats spawn at once. Even indices start at Y = -5 and exit at +5; odd ones
            // do the reverse. charge is 1 + i / 7f, from 1 up to about 7.14, which spreads their
            // firing over time.
            for (int i = 0; i < chaseWaypoint2.Length; i++)
            {
                float startY = i % 2 == 0 ? -5f : +5f;

                var cat = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.SineInOut,
                    new Vector2(chaseWaypoint2[i].X, startY),
                    chaseWaypoint2[i],
                    new Vector2(chaseWaypoint2[i].X, -startY)));

                Session.ScriptManager.Execute(new Behavior1(cat, charge: 1f + i / 7f, rate: 2.5f, speed: 4.5f, hold: 0.5f, shot: minionCat01));
            }

            // The sixteen-second wait covers the spread of charge times before Millicent arrives.
            yield return Wait[16f];

            // Final battle with Millicent

            const int millicentPhase1 = 2200;
            // millicentPhase1 is used for her phases 1 and 3. millicentPhase2 is used for phases
            // 2, 4, 5 and the final phase.
            const int millicentPhase2 = 3800;

            // Remove stray bullets, install the Boss Background and start the boss battle
            BulletManager.Clear(Owner.Enemy, false);
            // Same setup as Jeanette's fight: clear enemy bullets, add the background and register
            // both sprites with OverlayLayer.
            Session.Scene.Add(millicentBackground);
            Session.Scene.OverlayLayer.Add(millicentBg);
            Session.Scene.OverlayLayer.Add(millicentOverlay);

            Session.StartBossBattle(millicent, millicentSwipe);
            Session.SetBossDummy();

            millicent.Path = new WaypointPath(Ease.SineInOut, new Vector2(14f, 0.5f), new Vector2(9f, 0f));
            millicent.Path.Next(2f);

            // The wait is three seconds against a two-second glide, so she settles before the
            // dialogue.
            yield return Wait[3f];

            Session.ShowDialogue(dialogueMillicentMeet);
            yield return null;

            Session.EndBossPhase(false);
            Session.BeginBoss("Millicent Elmsley Charles Helena Astor", dialogueMillicentLose);

            // The boss music cue starts only after she has been named and given her Lose dialogue.
            AudioManager.PlayCue("Stage02Boss");

            Session.SetBossPhase(millicentPhase1, 30, false);

            // Movement
            millicent.NoClip = true;
            millicent.Path = new WaypointPath(Ease.SineInOut, millicent.Position, new Vector2(9, 0));
            millicent.Path.Next(2);
            yield return new WaitForPath(millicent);
            millicent.NoClip = false;

            // The auto-fire interval starts at 1.2 and is recomputed after the first one-second
            // wait.
            millicent.SetAutoFire(1.2f, millicentBasic01, true, false);

            // Phase 1

            while (true)
            {
                yield return BossWait[millicent, 1];

                if (millicent.IsPhaseComplete)
                {
                    break;
                }

                // After each one-second wait the loop fires millicentBasic02 once. AutoFireRate is
                // then 0.3 + h * 0.4 + (1 - Rank) * 0.6, where h is the lower of boss time and
                // health. At Rank 1, h = 1 gives 0.7 and h = 0 gives 0.3. At Rank 0 both values
                // are 0.6 higher.
                BulletManager.Fire(millicentBasic02, millicent);
                millicent.AutoFireRate = 0.3f + Math.Min(Session.BossTimeNormal, millicent.HealthAmount) * 0.4f + (1f - Session.Rank) * 0.6f;
            }

            // Phase 2

            Session.EndBossPhase(true);
            // The same background fade as Jeanette's phase 2, but over two seconds with CubicInOut
            // easing.
            background.Add(new Interpolator(2f, Ease.CubicInOut, i => Session.Scene.BossBgComposite.Amount = i.Value));

            Session.SetBossPhase(millicentPhase2, 45, true);
            millicent.NoClip = true;
            millicent.Path = new WaypointPath(Ease.SineInOut, millicent.Position, new Vector2(9, 0));
            millicent.Path.Next(2);
            yield return new WaitForPath(millicent);
            millicent.NoClip = false;

            // Random targets inside the box from (8, -1) to (11, 1). Auto-fire switches to
            // millicentBasic03 every 3.
            millicent.Path = new RandomPath(millicent.Position, new Vector2(8f, -1f), new Vector2(11f, 1f), Ease.CubicOut);
            millicent.SetAutoFire(3, millicentBasic03, true, false);

            // Create the secondary orbs
            var millicentPhase02Orb = new OrbitEntity<MillicentOrb>(2, false) {
                Parent = millicent,
                Offset = new Vector2(0.4f, 0f),
                Radius = 1.2f,
                Rotation = (float)Math.PI / 2,
                RotationVelocity = 0
            };

            // The orbit constructor already holds its two orbs in Entities, so they are armed
            // before the orbit joins the scene. The orbs fire millicentSpecial02a, with an
            // interval from 0.8 at Rank 0 down to 0.2 at Rank 1.
            foreach (var orb in millicentPhase02Orb.Entities)
            {
                orb.SetAutoFire(0.2f + (1f - Session.Rank) * 0.6f, millicentSpecial02a, true, true);

                // The lambda finds its orb through i.Tag and sets both Rotation and
                // BulletDirection to (Value * 2 - 1) * π/8. A Value of 0 gives -π/8, 0.5 gives 0
                // and 1 gives +π/8, looping every two seconds.
                orb.Add(new Interpolator(2f, InterpolatorMode.Loop, i =>
                {
                    ((MillicentOrb)i.Tag).Rotation =
                        ((MillicentOrb)i.Tag).BulletDirection = (i.Value * 2 - 1) * (float)Math.PI / 8.0f;
                }) { Tag = orb });
            }

            Session.Scene.Add<OrbitEntity<MillicentOrb>>(millicentPhase02Orb); // do this in order to ensure it's added to the scene

            // Each step moves to a new random point over two seconds and then waits five.
            do
            {
                millicent.Path.Next(2);

                yield return BossWait[millicent, 5];
            }
            while (!millicent.IsPhaseComplete);

            // Remove the orbs
            millicentPhase02Orb.RemoveSelf();

            // Yielding null after RemoveSelf gives the script runner a step before the next phase
            // starts.
            yield return null;

            // Phase 3

            Session.EndBossPhase(2, true);
            // Both Millicent and the camera quake. Amount is cleared at once because this phase
            // reuses phase-1 values and shows no boss background.
            millicent.Quake();
            Session.Scene.MainCamera.SetQuake(8f, 6f);
            Session.Scene.BossBgComposite.Amount = 0;

            // Phase 3 reuses phase 1's health value, 30 and false.
            Session.SetBossPhase(millicentPhase1, 30, false);
            millicent.NoClip = true;
            millicent.Path = new WaypointPath(Ease.SineInOut, millicent.Position, new Vector2(9, 0));
            millicent.Path.Next(2);
            yield return new WaitForPath(millicent);
            millicent.NoClip = false;

            var millicentPhase03Orbit = new OrbitEntity<MillicentOrb>(2, false) {
                Parent = millicent,
                Radius = 1f,
                Rotation = (float)Math.PI / 2,
                RotationVelocity = 0
            };

            // This orbit is added to the scene before its orbs are armed, the reverse of phase 2.
            // It has no Offset, so it centres on Millicent.
            Session.Scene.Add<OrbitEntity<MillicentOrb>>(millicentPhase03Orbit); // do this in order to ensure it's added to the scene

            foreach (var orb in millicentPhase03Orbit.Entities)
            {
                // These orbs fire orbSpray, with an interval from 0.9 at Rank 0 down to 0.2 at
                // Rank 1.
                orb.SetAutoFire(0.2f + (1f - Session.Rank) * 0.7f, orbSpray, true, true);
            }

            // A narrower box than phase 2, X from 10 to 11. She returns to the phase-1 auto-fire
            // of millicentBasic01 every 1.2.
            millicent.Path = new RandomPath(millicent.Position, new Vector2(10f, -1f), new Vector2(11f, 1f), Ease.SineOut);
            millicent.SetAutoFire(1.2f, millicentBasic01, true, false);

            while (true)
            {
                // A three-second move and a four-second wait per pass. The fire and AutoFireRate
                // update repeat phase 1 exactly.
                millicent.Path.Next(3);

                yield return BossWait[millicent, 4];

                if (millicent.IsPhaseComplete)
                {
                    break;
                }

                BulletManager.Fire(millicentBasic02, millicent);
                millicent.AutoFireRate = 0.3f + Math.Min(Session.BossTimeNormal, millicent.HealthAmount) * 0.4f + (1f - Session.Rank) * 0.6f;
            }

            // Remove the orbs
            millicentPhase03Orbit.RemoveSelf();

            // Phase 4

            Session.EndBossPhase(true);
            // Phase 4 fades the boss background in again over two seconds.
            background.Add(new Interpolator(2f, Ease.CubicInOut, i => Session.Scene.BossBgComposite.Amount = i.Value));

            Session.SetBossPhase(millicentPhase2, 60, true);
            millicent.NoClip = true;
            millicent.Path = new WaypointPath(Ease.SineInOut, millicent.Position, new Vector2(9, 0));
            millicent.Path.Next(2);
            yield return new WaitForPath(millicent);
            millicent.NoClip = false;

            // The list keeps the twelve orbs so they can be killed when the phase ends.
            List<MillicentOrb> millicentPhase04Orbs = new List<MillicentOrb>();

            {
                // Six columns at X = 10, 8, 6, 4, 2 and 0, each with one orb at Y = -3.5 and one
                // at 3.5.
                List<Vector2> positions = new List<Vector2>();

                positions.Add(new Vector2(10, -3.5f));
                positions.Add(new Vector2(10, 3.5f));

                positions.Add(new Vector2(8, -3.5f));
                positions.Add(new Vector2(8, 3.5f));

                positions.Add(new Vector2(6, -3.5f));
                positions.Add(new Vector2(6, 3.5f));

                positions.Add(new Vector2(4, -3.5f));
                positions.Add(new Vector2(4, 3.5f));

                positions.Add(new Vector2(2, -3.5f));
                positions.Add(new Vector2(2, 3.5f));

                positions.Add(new Vector2(0, -3.5f));
                positions.Add(new Vector2(0, 3.5f));

                float initialDistance = 1f;

                // Each orb starts on a circle of radius 1 around Millicent at angle 2π * i / 12,
                // which is 30 degrees apart. i = 0 starts one unit to her right and i = 3 one unit
                // below her, then the path leads to the orb's column point.
                for (int i = 0; i < positions.Count; i++)
                {
                    var orb = Session.AddEnemy<MillicentOrb>(1, new WaypointPath(Ease.SineInOut,
                        new Vector2((float)Math.Cos(MathHelper.TwoPi * i / positions.Count) * initialDistance + millicent.Position.X,
                                    (float)Math.Sin(MathHelper.TwoPi * i / positions.Count) * initialDistance + millicent.Position.Y),
                        positions[i]));

                    orb.NoClip = true;
                    // The chained assignment gives all three angles the same value: +π/2 for even
                    // indices, which are the Y = -3.5 row, and -π/2 for odd ones, which are the Y
                    // = +3.5 row.
                    orb.BulletDirectionOld = orb.BulletDirection = orb.Rotation = (i % 2 == 0 ? 1 : -1) * (float)Math.PI / 2f;

                    // offset 0 skips the behavior's initial delay. speed 2 is the duration of the
                    // flight out to the column.
                    Session.ScriptManager.Execute(new MillicentPhase04OrbBehavior(orb, 0, 2.0f, millicentSpecial04a));

                    millicentPhase04Orbs.Add(orb);
                }
            }

            // Random targets inside the box from (9, -1.5) to (11, 1.5), with QuadraticOut easing.
            millicent.Path = new RandomPath(millicent.Position, new Vector2(9f, -1.5f), new Vector2(11f, 1.5f), Ease.QuadraticOut);

            do
            {
                // Each pass starts a four-second move, waits three, fires millicentBasic02 if the
                // phase is still running, and waits three more.
                millicent.Path.Next(4);
                yield return BossWait[millicent, 3];

                if (millicent.IsPhaseComplete)
                {
                    break;
                }

                BulletManager.Fire(millicentBasic02, millicent);
                yield return BossWait[millicent, 3];
            }
            while (!millicent.IsPhaseComplete);

            // The orbs are killed explicitly, which also lets their behaviors finish.
            foreach (var orb in millicentPhase04Orbs)
            {
                orb.Kill();
            }

            // Phase 5

            Session.EndBossPhase(2, true);
            millicent.Quake();
            Session.Scene.MainCamera.SetQuake(8f, 6f);

            // There is no EndBossPhase(true) or fade here, so BossBgComposite.Amount keeps
            // whatever phase 4's interpolator left it at.
            Session.SetBossPhase(millicentPhase2, 60, true);

            // Movement
            millicent.NoClip = true;
            millicent.Path = new WaypointPath(Ease.SineInOut, millicent.Position, new Vector2(9, 0));
            millicent.Path.Next(2);
            yield return new WaitForPath(millicent);
            millicent.NoClip = false;

            // Create the orbiting orbs
            var millicentPhase05Orb = new OrbitEntity<MillicentOrb>(3, false) {
                Parent = millicent,
                Radius = 1.5f,
                Rotation = 0,
                RotationVelocity = 3f
            };

            // Two rings of three orbs share radius 1.5 and spin in opposite directions, at
            // RotationVelocity 3 and -3. Every orb fires millicentSpecial02a, with an interval
            // from 0.5 at Rank 0 down to 0.25 at Rank 1.
            foreach (var orb in millicentPhase05Orb.Entities)
            {
                orb.SetAutoFire(0.25f + (1f - Session.Rank) * 0.25f, millicentSpecial02a, true, true);
            }

            var millicentPhase05Orb2 = new OrbitEntity<MillicentOrb>(3, false) {
                Parent = millicent,
                Radius = 1.5f,
                Rotation = 0,
                RotationVelocity = -3f
            };

            foreach (var orb in millicentPhase05Orb2.Entities)
            {
                orb.SetAutoFire(0.25f + (1f - Session.Rank) * 0.25f, millicentSpecial02a, true, true);
            }

            Session.Scene.Add<OrbitEntity<MillicentOrb>>(millicentPhase05Orb); // do this in order to ensure it's added to the scene
            Session.Scene.Add<OrbitEntity<MillicentOrb>>(millicentPhase05Orb2); // do this in order to ensure it's added to the scene

            // A random walk in the box from (10, -2) to (11, 2) with 1.1. Her own auto-fire
            // switches to millicentSpecial02b, with an interval from 0.35 at Rank 0 down to 0.15
            // at Rank 1.
            millicent.Path = new RandomWalkPath(millicent.Position, new Vector2(10f, -2f), new Vector2(11f, 2f), 1.1f, Ease.SineInOut);
            millicent.SetAutoFire(0.15f + (1f - Session.Rank) * 0.2f, millicentSpecial02b, true, true);

            do
            {
                // A 1.5-second move and a three-second wait per pass, with no extra shots beyond
                // auto-fire.
                millicent.Path.Next(1.5f);

                yield return BossWait[millicent, 3];
            }
            while (!millicent.IsPhaseComplete);

            // Remove the orbs
            millicentPhase05Orb.RemoveSelf();
            millicentPhase05Orb2.RemoveSelf();

            // As after phase 2, one null step passes between removing the rings and the next phase
            // break.
            yield return null;

            // Final phase

            Session.EndBossPhase(2, true);
            millicent.Quake();
            Session.Scene.MainCamera.SetQuake(8f, 6f);

            Session.SetBossPhase(millicentPhase2, 60, true);

            millicent.NoClip = true;
            // NoClip stays on through the three-second wait below. The path follows Session.Player
            // with 10 and SineOut easing.
            millicent.Path = new FollowPathVertical(millicent.Position, Session.Player, 10f, Ease.SineOut);
            millicent.Path.Next(2);

            // An outer ring of five orbs with radius 1.5 and an inner ring of three with radius
            // 0.75. They turn at 0.4 and -0.4 with RotateEntities set, and all fire
            // millicentSpecial02a, with an interval from 0.65 at Rank 0 down to 0.25 at Rank 1.
            var millicentPhase06Orb = new OrbitEntity<MillicentOrb>(5, false) {
                RotateEntities = true,
                Parent = millicent,
                Radius = 1.5f,
                Rotation = 0,
                RotationVelocity = 0.4f
            };

            foreach (var orb in millicentPhase06Orb.Entities)
            {
                orb.SetAutoFire(0.25f + (1f - Session.Rank) * 0.4f, millicentSpecial02a, true, true);
            }

            var millicentPhase06Orb2 = new OrbitEntity<MillicentOrb>(3, false) {
                RotateEntities = true,
                Parent = millicent,
                Radius = 0.75f,
                Rotation = 0,
                RotationVelocity = -0.4f
            };

            foreach (var orb in millicentPhase06Orb2.Entities)
            {
                orb.SetAutoFire(0.25f + (1f - Session.Rank) * 0.4f, millicentSpecial02a, true, true);
            }

            // Both rings are armed during this wait but join the scene only after it, together
            // with NoClip being turned off.
            yield return Wait[3f];

            millicent.NoClip = false;

            Session.Scene.Add<OrbitEntity<MillicentOrb>>(millicentPhase06Orb);
            Session.Scene.Add<OrbitEntity<MillicentOrb>>(millicentPhase06Orb2);

            millicent.SetAutoFire(0.15f + (1f - Session.Rank) * 0.2f, millicentSpecial02b, true, true);

            do
            {
                // A short 0.5-second wait is followed by a phase check and then a health-based
                // wait.
                millicent.Path.Next(1.5f);
                yield return BossWait[millicent, 0.5f];

                if (millicent.IsPhaseComplete)
                {
                    break;
                }

                // 2.5 - h * 1.5, where h is the lower of the current boss's health and the boss
                // time. h = 1 gives 1.0 second and h = 0 gives 2.5, so the cycle slows from 1.5
                // seconds to 3 as h falls.
                yield return BossWait[millicent, 2.5f - MathHelper.Min(Session.CurrentBoss.HealthAmount, Session.BossTimeNormal) * 1.5f];
            }
            while (!millicent.IsPhaseComplete);

            millicentPhase06Orb2.RemoveSelf();
            millicentPhase06Orb.RemoveSelf();

            // One null step after removing the rings, before the fight is closed.
            yield return null;

            // Final finale.
            Session.EndBossPhase(2, true);
            // EndBoss follows the last phase break, as at the end of Jeanette's fight, and the
            // background is cleared at once.
            Session.EndBoss();

            millicent.Quake();
            Session.Scene.MainCamera.SetQuake(8f, 6f);

            Session.Scene.BossBgComposite.Amount = 0;

            Session.SetBossDummy();

            // The exit path to (15, 0) is set now but started only after the win dialogue.
            millicent.Path = new WaypointPath(Ease.SineInOut, millicent.Position, new Vector2(15f, 0f));

            yield return Wait[2f];

            // Unlike every other dialogue call, this one also passes the string "Stage02Talk".
            Session.ShowDialogue(dialogueMillicentWin, "Stage02Talk");
            yield return null;

            // A three-second exit matched by a three-second wait before the background is removed.
            millicent.Path.Next(3f);

            yield return Wait[3.0f];

            Session.EndBossPhase(false);
            millicentBackground.RemoveSelf();

            Session.EndBossBattle();

            yield return Wait[1.0f];

            // This is the end... again
            Session.Scene.FadeOut();
            // The stage's coroutine ends after this wait.
            yield return Wait[3.0f];
        }

        #region Behavior

        /// <summary>
        /// Move the sigil onto the player, then let it fire, until it dies
        /// </summary>
        class JeanettePhase02SigilBehavior : Command
        {
            /// <summary>
            /// The sigil whose NotifyRemoved this command subscribes to in its constructor.
            /// </summary>
            JeanetteSigil sigil;
            /// <summary>
            /// Seconds per glide onto the player, used both as the path duration and as the wait
            /// after it.
            /// </summary>
            float rate;
            /// <summary>
            /// Seconds the sigil fires each cycle before it moves again.
            /// </summary>
            float wait;

            /// <summary>
            /// Subscribes OnNotifyRemoved to the sigil's NotifyRemoved. Dispose removes that
            /// subscription, so the two must stay paired.
            /// </summary>
            public JeanettePhase02SigilBehavior(JeanetteSigil sigil, float rate, float wait)
            {
                this.sigil = sigil;
                this.sigil.NotifyRemoved += OnNotifyRemoved;

                this.rate = rate;
                this.wait = wait;
            }

            /// <summary>
            /// Loops pause, glide and fire until the sigil is dead or dying. There is no other
            /// exit. With rate 2 and wait 3 each cycle lasts five seconds.
            /// </summary>
            public override IEnumerator<IInstruction> Execute()
            {
                while (true)
                {
                    sigil.PauseAutoFire();
                    // The player's position is read once per cycle, so the sigil heads to where
                    // the player was when the glide started and does not track the player during
                    // it.
                    sigil.Path = new WaypointPath(Ease.SineInOut, sigil.Position, Session.Player.Position);
                    sigil.Path.Next(rate);
                    yield return new WaitForSeconds(rate);

                    // Both waits are followed by a death check, so a dead sigil never resumes fire
                    // or starts another glide.
                    if (sigil.IsDeadOrDying)
                        break;

                    sigil.PlayAutoFire();
                    yield return new WaitForSeconds(wait);

                    if (sigil.IsDeadOrDying)
                        break;
                }
            }

            /// <summary>
            /// Undoes the constructor's NotifyRemoved subscription.
            /// </summary>
            public override void Dispose()
            {
                sigil.NotifyRemoved -= OnNotifyRemoved;
            }
        }

        /// <summary>
        /// Move the orb into place, then sweep it back and forth while it fires
        /// </summary>
        class MillicentPhase04OrbBehavior : Command
        {
            /// <summary>
            /// The orb's spawn path, from the ring start to its column point, is consumed by
            /// Execute before being replaced.
            /// </summary>
            Enemy orb;
            /// <summary>
            /// Seconds to wait before the first move. The waiting step is skipped when offset is
            /// zero or negative.
            /// </summary>
            float offset;
            /// <summary>
            /// Seconds for the flight from the ring to the column point.
            /// </summary>
            float speed;
            BulletDefinition bullet;

            /// <summary>
            /// Subscribes to the orb's NotifyRemoved as the sigil behavior does. Dispose removes
            /// the subscription.
            /// </summary>
            public MillicentPhase04OrbBehavior(Enemy orb, float offset, float speed, BulletDefinition bullet)
            {
                this.orb = orb;
                this.orb.NotifyRemoved += OnNotifyRemoved;

                this.offset = offset;
                this.speed = speed;
                this.bullet = bullet;
            }

            /// <summary>
            /// First finishes the spawn path to the column point. It then replaces the path with a
            /// loop between that point and two units to its right and starts firing once per
            /// second, and keeps stepping the loop until the command completes.
            /// </summary>
            public override IEnumerator<IInstruction> Execute()
            {
                if (offset > 0)
                {
                    yield return new WaitForSeconds(offset);
                }
                orb.Path.Next(speed);

                yield return new WaitForPathNode(orb);

                // orb.Position is read once the node is reached, so the loop is anchored at the
                // column point.
                orb.Path = new WaypointLoop(Ease.CircularOut, orb.Position, orb.Position + new Vector2(+2f, 0f));
                orb.SetAutoFire(1.0f, bullet, true, false);

                while (!IsComplete)
                {
                    // With h the lower of boss time and the current boss's health, the bounds are
                    // 0.5 + 1.5h and 2 + h. h = 1 gives 2 to 3 seconds and h = 0 gives 0.5 to 2,
                    // so the sweeps quicken as the boss weakens.
                    orb.Path.Next(RandomUtil.NextFloat(0.5f + Math.Min(Session.BossTimeNormal, Session.CurrentBoss.HealthAmount) * 1.5f, 2.0f + Math.Min(Session.BossTimeNormal, Session.CurrentBoss.HealthAmount) * 1.0f));
                    // The larger of h and 0.3 + (1 - Rank). At Rank 1 it falls from 1 to a floor
                    // of 0.3 as h drops. At Rank 0 it never goes below 1.3.
                    orb.AutoFireRate = MathHelper.Max(Math.Min(Session.BossTimeNormal, Session.CurrentBoss.HealthAmount), 0.3f + (1f - Session.Rank) * 1.0f);

                    yield return new WaitForPathNode(orb);
                }
            }

            /// <summary>
            /// Undoes the constructor's NotifyRemoved subscription.
            /// </summary>
            public override void Dispose()
            {
                orb.NotifyRemoved -= OnNotifyRemoved;
            }
        }
        #endregion
    }
}
