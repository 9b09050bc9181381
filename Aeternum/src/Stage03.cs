/*
 * Scripts one full shooter stage, from the intro through two boss fights to the closing fade. The
 * constructor loads every bullet pattern, texture and dialogue the stage uses into fields and
 * builds a tinted multi-layer scrolling background, so Script only reads what is already loaded.
 * Script is an iterator that the engine steps through: each yielded instruction pauses it, and
 * between yields it spawns enemy waves, starts boss battles and swaps boss paths and fire
 * patterns. Most boss phases follow one order: end the previous phase, set the new one, move the
 * boss into place, then loop or wait on its attack until the phase reports complete. A nested
 * command drives Batt alongside Samantha's last phase.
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
using IxteTia.Escapement.Rendering;
using IxteTia.Escapement.Scripting;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// Holds the stage's assets as fields filled once in the constructor and read by Script; the
    /// two boss objects are also created there and reused across phases, with Batt returning during
    /// Samantha's sixth phase.
    /// </summary>
    internal class Stage03 : Stage
    {
        /// <summary>
        /// Health values passed as the first argument of Session.AddEnemy: MajinNekoRed uses
        /// catHealth, MajinNekoBlue blueCatHealth, MajinNekoWhite bigCatHealth and TechnoCorgi
        /// corgiHealth. Changing one changes every wave of that type.
        /// </summary>
        private const int catHealth      = 20;
        private const int blueCatHealth  = 80;
        private const int bigCatHealth   = 200;
        private const int corgiHealth    = 350;

        /// <summary>
        /// Both bosses are built once in the constructor; batt is used in its own fight and again
        /// in Samantha's sixth phase, so its state carries over between the two.
        /// </summary>
        private Batt                 batt;
        private Samantha             samantha;
        /// <summary>
        /// Parent entity for every parallax layer; SetScroll targets it as a whole, and the boss
        /// background fade interpolators are attached to it as well.
        /// </summary>
        private Entity               background;
        private ScrollingSprite      bgWall;
        private ScrollingSprite      bgLight1;
        private ScrollingSprite      bgLight2;
        private ScrollingSprite      bgLight3;
        private ScrollingSprite      bgBooks1;
        private ScrollingSprite      bgBooks2;
        private ScrollingSprite      bgBooks3;
        /// <summary>
        /// Texture handed to StartBossBattle for Samantha's entrance; Batt's StartBossBattle call
        /// passes none.
        /// </summary>
        private Texture2D            samanthaSwipe;
        /// <summary>
        /// Built in the constructor but added to the scene only when Samantha's fight starts, with
        /// its two sprites going onto the overlay layer at the same time.
        /// </summary>
        private Entity               samanthaBackground;
        private Sprite               samanthaBG;
        private ScrollingSprite      samanthaOverlay;
        /// <summary>
        /// Bullet patterns loaded from content. Several are reused: minionCat05 by most red-cat
        /// waves, corgiCoverage01 by every corgi, and samanthaPhase01 again in Samantha's fourth
        /// phase.
        /// </summary>
        private BulletDefinition     corgiCoverage01;
        private BulletDefinition     minionCat04;
        private BulletDefinition     minionCat05;
        private BulletDefinition     minionCat06;
        private BulletDefinition     battPhase01a;
        private BulletDefinition     battPhase01b;
        private BulletDefinition     battPhase02a;
        private BulletDefinition     battPhase03a;
        private BulletDefinition     battPhase03b;
        private BulletDefinition     samanthaPhase01;
        private BulletDefinition     samanthaPhase02a;
        private BulletDefinition     samanthaPhase03a;
        private BulletDefinition     samanthaPhase03b;
        private BulletDefinition     samanthaPhase04a;
        private BulletDefinition     samanthaPhase05a;
        private BulletDefinition     samanthaPhase06a;
        private BulletDefinition     samanthaPhase06b;
        /// <summary>
        /// The Lose dialogues are handed to BeginBoss when each boss fight proper starts; the Win
        /// dialogues are shown by Script after that boss's last phase.
        /// </summary>
        private Dialogue             dialogueStage03Begin;
        private Dialogue             dialogueBattMeet;
        private Dialogue             dialogueBattWin;
        private Dialogue             dialogueBattLose;
        private Dialogue             dialogueSamanthaMeet;
        private Dialogue             dialogueSamanthaWin;
        private Dialogue             dialogueSamanthaLose;
        /// <summary>
        /// Shared wait instructions indexed in Script: Wait by a duration alone, BossWait by the
        /// boss and a duration. Every BossWait is followed by an IsPhaseComplete check, which lets
        /// an attack loop exit partway through a cycle.
        /// </summary>
        private WaitForSeconds       Wait;
        private BossPhaseWait        BossWait;

        /// <summary>
        /// Stops any playing music, loads every asset and builds the backgrounds. The background
        /// entity is added to the scene here, before Script runs, while Samantha's backdrop waits
        /// until her fight.
        /// </summary>
        public Stage03()
        {
            AudioManager.StopMusic();

            Wait   = new WaitForSeconds();
            BossWait = new BossPhaseWait();

            corgiCoverage01 = content.Load<BulletDefinition>(@"Bullets\Stage03\CorgiCoverage01");
            minionCat04     = content.Load<BulletDefinition>(@"Bullets\Stage03\minionCat04");
            minionCat05     = content.Load<BulletDefinition>(@"Bullets\Stage03\minionCat05");
            minionCat06     = content.Load<BulletDefinition>(@"Bullets\Stage03\minionCat06");
            battPhase01a    = content.Load<BulletDefinition>(@"Bullets\Stage03\BattPhase01a");
            battPhase01b    = content.Load<BulletDefinition>(@"Bullets\Stage03\BattPhase01b");
            battPhase02a    = content.Load<BulletDefinition>(@"Bullets\Stage03\BattPhase02a");
            battPhase03a    = content.Load<BulletDefinition>(@"Bullets\Stage03\BattPhase03a");
            battPhase03b    = content.Load<BulletDefinition>(@"Bullets\Stage03\BattPhase03b");
            samanthaPhase01 = content.Load<BulletDefinition>(@"Bullets\Stage03\SamanthaPhase01");
            samanthaPhase02a = content.Load<BulletDefinition>(@"Bullets\Stage03\SamanthaPhase02a");
            samanthaPhase03a = content.Load<BulletDefinition>(@"Bullets\Stage03\SamanthaPhase03a");
            samanthaPhase03b = content.Load<BulletDefinition>(@"Bullets\Stage03\SamanthaPhase03b");
            samanthaPhase04a = content.Load<BulletDefinition>(@"Bullets\Stage03\SamanthaPhase04a");
            samanthaPhase05a = content.Load<BulletDefinition>(@"Bullets\Stage03\SamanthaPhase05a");
            samanthaPhase06a = content.Load<BulletDefinition>(@"Bullets\Stage03\SamanthaPhase06a");
            samanthaPhase06b = content.Load<BulletDefinition>(@"Bullets\Stage03\SamanthaPhase06b");

            // Three textures feed all seven parallax layers: the wall, three light strips cut from
            // one texture and three book stacks cut from another.
            var bgWallTex    = content.Load<Texture2D>(@"Textures\Backgrounds\library-bg");
            var bgLightsTex  = content.Load<Texture2D>(@"Textures\Backgrounds\library-lights");
            var bgBooksTex   = content.Load<Texture2D>(@"Textures\Backgrounds\library-stacks");

            // Each sprite goes both into the background entity, which SetScroll later targets, and
            // into Session.Scene.BackgroundLayer, in the order written from the wall to bgBooks1.
            background = Session.Scene.Add(new Entity());

            // The wall uses LinearWrap sampling and a 1280 by 720 source; the light strips and
            // book stacks each take a 1280 by 360 band of their textures.
            background.Add(bgWall = new ScrollingSprite(bgWallTex, new Vector2(0, 360)) { SamplerState = SamplerState.LinearWrap, SourceRectangle = new Rectangle(0, 0, 1280, 720), Multiplier = 0.25f });
            Session.Scene.BackgroundLayer.Add(bgWall);
            // The three light strips share one texture and sit 20 pixels apart; the ones with
            // smaller Multiplier are blended further toward DarkSlateBlue: 0.8 at Multiplier 0.15,
            // 0.4 at 0.25, 0.1 at 0.45.
            background.Add(bgLight1 = new ScrollingSprite(bgLightsTex, new Vector2(0, 360)) { Position = Global.PixelsToMeters(0, -20), Color = Color.Lerp(Color.White, Color.DarkSlateBlue, 0.8f), SamplerState = SamplerState.PointWrap, SourceRectangle = new Rectangle(0, 000, 1280, 360), Multiplier = 0.15f });
            Session.Scene.BackgroundLayer.Add(bgLight1);
            background.Add(bgLight2 = new ScrollingSprite(bgLightsTex, new Vector2(0, 360)) { Position = Global.PixelsToMeters(0, -40), Color = Color.Lerp(Color.White, Color.DarkSlateBlue, 0.4f), SamplerState = SamplerState.PointWrap, SourceRectangle = new Rectangle(0, 000, 1280, 360), Multiplier = 0.25f });
            Session.Scene.BackgroundLayer.Add(bgLight2);
            background.Add(bgLight3 = new ScrollingSprite(bgLightsTex, new Vector2(0, 360)) { Position = Global.PixelsToMeters(0, -60), Color = Color.Lerp(Color.White, Color.DarkSlateBlue, 0.1f), SamplerState = SamplerState.PointWrap, SourceRectangle = new Rectangle(0, 000, 1280, 360), Multiplier = 0.45f });
            Session.Scene.BackgroundLayer.Add(bgLight3);

            // Book layers follow the same rule: bgBooks3 has Multiplier 0.07 and tint 0.8,
            // bgBooks2 0.1 and 0.3, bgBooks1 0.15 and no tint. bgBooks3 alone samples the lower
            // 360-pixel band of its texture (source Y 360), the others the upper band.
            background.Add(bgBooks3 = new ScrollingSprite(bgBooksTex, new Vector2(0, 0)) { Color = Color.Lerp(Color.White, Color.DarkSlateBlue, 0.8f), SourceRectangle = new Rectangle(0, 360, 1280, 360), Multiplier = 0.07f });
            Session.Scene.BackgroundLayer.Add(bgBooks3);
            background.Add(bgBooks2 = new ScrollingSprite(bgBooksTex, new Vector2(0, 0)) { Color = Color.Lerp(Color.White, Color.DarkSlateBlue, 0.3f), Position = Global.PixelsToMeters(0, 020), SourceRectangle = new Rectangle(0, 000, 1280, 360), Multiplier = 0.1f });
            Session.Scene.BackgroundLayer.Add(bgBooks2);
            background.Add(bgBooks1 = new ScrollingSprite(bgBooksTex, new Vector2(0, 0)) { Position = Global.PixelsToMeters(0, 45), SourceRectangle = new Rectangle(0, 000, 1280, 360), Multiplier = 0.15f });
            Session.Scene.BackgroundLayer.Add(bgBooks1);

            // Batt's constructor receives the content manager; Samantha's takes no arguments.
            batt = new Batt(content);

            samantha = new Samantha();

            samanthaSwipe = content.Load<Texture2D>(@"Textures\Transitions\cracked");

            var samanthaBgTex = content.Load<Texture2D>(@"Textures\Backgrounds\samantha");
            var samanthaOverlayTex = content.Load<Texture2D>(@"Textures\Backgrounds\rafters");

            // Adds the backdrop at double scale, a multiply-blended rafter overlay at 85 percent
            // black that scrolls on both axes, and an interpolator that rocks it. Origin is the
            // centre of the 1440 by 900 source, so Rotation turns the overlay about its middle.
            // Each repeating 16-unit cycle sets Rotation to sin(2π·Value) × π/2 × 0.03125, that is
            // sin × π/64, peaking near 0.049 radians (about 2.8 degrees) either way at Value 0.25
            // and 0.75.
            samanthaBackground = new Entity
            {
                (samanthaBG = new Sprite(samanthaBgTex, new Vector2(0, 180)) { Scale = new Vector2(2.0f) }),
                (samanthaOverlay = new ScrollingSprite(samanthaOverlayTex) { Position = Global.PixelsToMeters(640, 0), SourceRectangle = new Rectangle(0, 0, 1440, 900), Origin = new Vector2(720, 450), Color = Color.Black * 0.85f, ScrollRate = new Vector2(-0.25f, 0.0625f), BlendState = BlendStates.Multiply, SamplerState = SamplerState.LinearWrap }),
                new Interpolator(16, InterpolatorMode.Repeat, i => { samanthaOverlay.Rotation = (float)Math.Sin(i.Value * MathHelper.TwoPi) * (MathHelper.PiOver2 * 0.03125f); })
            };

            dialogueStage03Begin      = content.Load<Dialogue>(@"Dialogues\stage03-begin");
            dialogueBattMeet          = content.Load<Dialogue>(@"Dialogues\stage03-batt-meet");
            dialogueBattWin           = content.Load<Dialogue>(@"Dialogues\stage03-batt-win");
            dialogueBattLose          = content.Load<Dialogue>(@"Dialogues\stage03-batt-lose");
            dialogueSamanthaMeet      = content.Load<Dialogue>(@"Dialogues\stage03-samantha-meet");
            dialogueSamanthaWin       = content.Load<Dialogue>(@"Dialogues\stage03-samantha-win");
            dialogueSamanthaLose      = content.Load<Dialogue>(@"Dialogues\stage03-samantha-lose");

            // Forces a garbage collection once all loading is done, before the stage begins.
            GC.Collect();

            // Starts the background scrolling at (1, 0); Samantha's phase 4 switches it to (-3, 0)
            // and the end of her fight restores this value.
            SetScroll(background, new Vector2(1, 0));
        }

        /// <summary>
        /// Runs the stage as a coroutine: each yield return hands an instruction to the engine, and
        /// the code after it resumes once that instruction finishes. Enemy waves are only spawned
        /// and given behaviours, never awaited, so the fixed waits set the pacing and waves can
        /// overlap when a wait is shorter than their behaviour.
        /// </summary>
        public override IEnumerator<IInstruction> Script()
        {
            // The stage music starts here, not in the constructor, which only stopped the previous
            // track.
            AudioManager.PlayCue("Stage03");
            Session.Scene.FadeIn();

            yield return Wait[ 4];

            Session.ShowDialogue(dialogueStage03Begin);
            yield return null;

            HudLayer.SetStage(3);

            yield return Wait[ 4];

            // Five red cats in a column: y = i / 4 × 4.5 − 2.25 gives −2.25, −1.125, 0, 1.125,
            // 2.25. Each enters at X 11.5, holds at X 10, crosses to the mirrored height at X 8
            // and leaves toward X 13 at half height; for i = 0 the path is (11.5, −2.25), (10,
            // −2.25), (8, 2.25), (13, −1.125).
            for (int i = 0; i < 5; i++)
            {
                float y = i / 4.0f * 4.5f - 2.25f;
                Enemy enemy = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.CubeOut, new Vector2(11.5f, y), new Vector2(10, y), new Vector2(8, -y), new Vector2(13, y / 2)));
                // Only Behavior6's second argument changes per cat (i × 0.3, so 0 to 1.2). The
                // rank term .1 + (1 − Rank) × .4 gives 0.5 at Rank 0, 0.3 at 0.5 and 0.1 at 1; the
                // same shape of formula, with other constants, recurs across the stage.
                Session.ScriptManager.Execute(new Behavior6(enemy, i * 0.3f, 1.0f, 1.5f, 8.0f, .1f + (1 - Session.Rank) * .4f, minionCat05));
            }

            yield return Wait[4];

            {
                // Two blue cats mirrored in Y: this one enters at Y −4 and the next at Y 4, each
                // dipping to ±1.5 before leaving at X 14.
                Enemy enemy = Session.AddEnemy<MajinNekoBlue>(blueCatHealth, new WaypointPath(Ease.QuadInOut, new Vector2(11, -4), new Vector2(9, -1.5f), new Vector2(14, -0.5f)));
                Session.ScriptManager.Execute(new Behavior6(enemy, 0f, 1.0f, 4.0f, 2.0f, 0.4f, minionCat04));
            }

            {
                Enemy enemy = Session.AddEnemy<MajinNekoBlue>(blueCatHealth, new WaypointPath(Ease.QuadInOut, new Vector2(11, 4), new Vector2(9, 1.5f), new Vector2(14, 0.5f)));
                Session.ScriptManager.Execute(new Behavior6(enemy, 0f, 1.0f, 4.0f, 2.0f, 0.4f, minionCat04));
            }

            yield return Wait[4];

            {
                // The corgi comes in from X 14 to X 8 and back out along Y 0. Its rank term .16 +
                // (1 − Rank) × .24 runs from 0.4 at Rank 0 down to 0.16 at Rank 1.
                Enemy enemy = Session.AddEnemy<TechnoCorgi>(corgiHealth, new WaypointPath(Ease.CubeOut, new Vector2(14, 0), new Vector2(8, 0), new Vector2(14, 0)));
                Session.ScriptManager.Execute(new Behavior2(enemy, 2, 2.0f, 1.5f, 3.0f, .16f + (1 - Session.Rank) * .24f, corgiCoverage01, 0));
            }

            yield return Wait[6];

            {
                // Thirty hand-placed points alternating roughly above and below Y 0; each becomes
                // one red cat's stopping point, and the same set is replayed later in the script.
                List<Vector2> points = new List<Vector2>();
                points.Add(new Vector2(9.24f, 2.10f));
                points.Add(new Vector2(9.70f, -2.04f));
                points.Add(new Vector2(9.81f, 2.36f));
                points.Add(new Vector2(9.19f, -1.39f));
                points.Add(new Vector2(9.76f, 1.38f));
                points.Add(new Vector2(9.27f, -2.99f));
                points.Add(new Vector2(9.18f, 2.72f));
                points.Add(new Vector2(9.95f, -1.41f));
                points.Add(new Vector2(8.85f, 1.23f));
                points.Add(new Vector2(10.17f, -2.78f));
                points.Add(new Vector2(10.37f, 2.86f));
                points.Add(new Vector2(8.84f, -2.16f));
                points.Add(new Vector2(8.65f, 2.12f));
                points.Add(new Vector2(8.66f, -1.32f));
                points.Add(new Vector2(10.30f, 1.74f));
                points.Add(new Vector2(10.64f, -2.13f));
                points.Add(new Vector2(8.64f, 2.83f));
                points.Add(new Vector2(8.45f, -3.04f));
                points.Add(new Vector2(9.66f, 2.99f));
                points.Add(new Vector2(10.5f, -1.37f));
                points.Add(new Vector2(10.63f, 1.25f));
                points.Add(new Vector2(10.68f, -2.86f));
                points.Add(new Vector2(10.91f, 2.48f));
                points.Add(new Vector2(9.20f, -2.40f));
                points.Add(new Vector2(9.20f, 1.59f));
                points.Add(new Vector2(8.41f, -2.45f));
                points.Add(new Vector2(8.36f, 1.15f));
                points.Add(new Vector2(9.79f, -2.94f));
                points.Add(new Vector2(9.76f, 1.94f));
                points.Add(new Vector2(10.10f, -2.18f));

                for (int i = 0; i < points.Count; i++)
                {
                    // s is the sign of the point's Y, so a cat whose point is above zero enters at
                    // Y 4.5 and leaves through Y −4.5, and one below zero does the reverse; for
                    // (9.24, 2.10), s = 1 gives (9.24, 4.5), (9.24, 2.10), (9.24, −4.5). A point
                    // with Y exactly 0 would give s = 0 and a path that starts and ends at Y 0.
                    // Behavior1's second argument steps by 0.1 per cat, 0 to 2.9.
                    float s = Math.Sign(points[i].Y);
                    Enemy enemy = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.CubeOut, new Vector2(points[i].X, s * 4.5f), points[i], new Vector2(points[i].X, -s * 4.5f)));
                    Session.ScriptManager.Execute(new Behavior1(enemy, i * .1f, 1.0f, 5.0f, .5f, minionCat05));
                }
            }

            yield return Wait[4];

            {
                // This corgi traces a rectangle: in at Y −2 from X 14 to 8, across to Y 2, then
                // back out to X 14.
                Enemy enemy = Session.AddEnemy<TechnoCorgi>(corgiHealth, new WaypointPath(Ease.CubeOut, new Vector2(14, -2), new Vector2(8, -2), new Vector2(8, 2), new Vector2(14, 2)));
                // The interpolator writes i.Value × 2 × TwoPi into BulletDirectionStored, so a
                // Value running 0 to 1 over each repeating 4-unit cycle sweeps 0 to 4π, two full
                // turns. The corgi travels in Tag and is cast back inside the lambda.
                enemy.Add(new Interpolator(4, InterpolatorMode.Repeat, i => ((TechnoCorgi)i.Tag).BulletDirectionStored = i.Value * 2 * MathHelper.TwoPi) { Tag = enemy });
                Session.ScriptManager.Execute(new Behavior6(enemy, 0, 1.0f, 4, 1, .16f + (1 - Session.Rank) * .34f, corgiCoverage01));
            }

            yield return Wait[4];

            {
                // Six white cats share this zigzag from (12, 5) down to (4, −5); the same list
                // instance goes to all six paths, and only Behavior3's second argument varies, 0
                // to 6.25 in steps of 1.25. The rank term .7 + (1 − Rank) × .9 spans 1.6 at Rank 0
                // to 0.7 at Rank 1.
                var points = new List<Vector2> { new Vector2(12, 5), new Vector2(8, 3.3f), new Vector2(10, 1), new Vector2(6, -1), new Vector2(8, -3.3f), new Vector2(4, -5) };

                for (int i = 0; i < 6; i++)
                {
                    Enemy enemy = Session.AddEnemy<MajinNekoWhite>(bigCatHealth, new WaypointPath(Ease.QuadInOut, points));
                    Session.ScriptManager.Execute(new Behavior3(enemy, i * 1.25f, 2.5f, 1.0f, .7f + (1 - Session.Rank) * .9f, minionCat06));
                }
            }

            yield return Wait[3];

            // Repeats the opening column of red cats with the per-cat Behavior6 value stepped by
            // 0.2 instead of 0.3 and its fourth argument 2 instead of 1.5.
            for (int i = 0; i < 5; i++)
            {
                float y = i / 4.0f * 4.5f - 2.25f;
                Enemy enemy = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.CubeOut, new Vector2(11.5f, y), new Vector2(10, y), new Vector2(8, -y), new Vector2(13, y / 2)));
                Session.ScriptManager.Execute(new Behavior6(enemy, i * 0.2f, 1.0f, 2f, 8.0f, .1f + (1 - Session.Rank) * .4f, minionCat05));
            }

            yield return Wait[4];

            {
                // Mirror of the earlier rectangle corgi: it enters at Y 2 and leaves at Y −2.
                Enemy enemy = Session.AddEnemy<TechnoCorgi>(corgiHealth, new WaypointPath(Ease.CubeOut, new Vector2(14, 2), new Vector2(8, 2), new Vector2(8, -2), new Vector2(14, -2)));
                enemy.Add(new Interpolator(4, InterpolatorMode.Repeat, i => ((TechnoCorgi)i.Tag).BulletDirectionStored = i.Value * 2 * MathHelper.TwoPi) { Tag = enemy });
                Session.ScriptManager.Execute(new Behavior6(enemy, 0, 1.0f, 4, 1, .16f + (1 - Session.Rank) * .34f, corgiCoverage01));
            }

            // The longest wait of the minion section lets the last waves play out before enemy
            // bullets are cleared and Batt appears.
            yield return Wait[12];

            // Stop all remaining bullets from minion phase
            BulletManager.Clear(Owner.Enemy);

            // Batt's entrance: the battle starts in a dummy boss state while Batt glides from (11,
            // −2) to (9, 0) with Next(2), then plays TongueOut and talks. The scored fight only
            // begins at BeginBoss after the dialogue.
            Session.StartBossBattle(batt);
            Session.SetBossDummy();
            batt.Path = new WaypointPath(Ease.CubeOut, new Vector2(11, -2), new Vector2(9, 0));
            batt.Path.Next(2);

            yield return Wait[2];

            batt.Sprite.Play("TongueOut");

            yield return Wait[3];

            Session.ShowDialogue(dialogueBattMeet);
            yield return null;

            // --- Batt: Phase 1

            Session.EndBossPhase(false);
            // The dummy phase is ended with false before BeginBoss, which receives the dialogue
            // for losing to Batt; the transitions between Batt's own phases pass true.
            Session.BeginBoss("Batt", dialogueBattLose);

            Vector2 phase01a_position = new Vector2(9, 0);
            // SetBossPhase receives the same (2400, 45, false) for all three Batt phases.
            Session.SetBossPhase(2400, 45, false);

            // Transition to phase 1 position
            if (batt.Position != phase01a_position)
            {
                batt.NoClip = true;
                batt.Path = new WaypointPath(Ease.CubeOut, batt.Position, phase01a_position);
                batt.Path.Next(3.0f);
                yield return new WaitForPath(batt);
                batt.NoClip = false;
            }

            // Four-node loop bouncing between (9, 0) and (10, ±2.5); each pass of the loop below
            // calls Next twice.
            batt.Path = new WaypointLoop(Ease.CircInOut, new Vector2(9, 0), new Vector2(10, -2.5f), new Vector2(9, 0), new Vector2(10, 2.5f));

            // One pass is three timed steps totalling 9 seconds: fire battPhase01a while moving
            // and spinning for 1.5, keep firing through a second move and a 3.5 wait, then switch
            // to battPhase01b for 4. The phase can end after any step, and SetAutoFire at the top
            // restores battPhase01a each pass. Rank 0 gives 0.6 and 0.4 for the two patterns; Rank
            // 1 gives 0.2 and 0.1.
            for (; ; )
            {
                batt.SetAutoFire(0.2f + (1 - Session.Rank) * .4f, battPhase01a, true, true);
                batt.Path.Next(1.5f);
                batt.Spin();
                yield return BossWait[batt, 1.5f];
                if (batt.IsPhaseComplete) break;
                batt.Path.Next(1.5f);
                yield return BossWait[batt, 3.5f];
                if (batt.IsPhaseComplete) break;
                batt.SetAutoFire(0.1f + (1 - Session.Rank) * .3f, battPhase01b, true, true);
                yield return BossWait[batt, 4.0f];
                if (batt.IsPhaseComplete) break;
            }

            // --- Batt: Phase 2

            Session.EndBossPhase(true);

            Vector2 phase02a_position = new Vector2(9, 0);
            Session.SetBossPhase(2400, 45, false);

            // Transition to phase 02a position
            batt.NoClip = true;
            batt.Path = new WaypointPath(Ease.CubeOut, batt.Position, phase02a_position);
            batt.Path.Next(3.0f);
            yield return new WaitForPath(batt);

            batt.NoClip = false;
            // Phase 2 is one stationary pattern, so WaitForPhase replaces a loop; the rank term
            // runs from 0.24 at Rank 0 to 0.06 at Rank 1.
            batt.SetAutoFire(0.06f + (1 - Session.Rank) * .18f, battPhase02a, true, true);
            yield return new WaitForPhase(batt);

            // --- Batt: Phase 3

            Session.EndBossPhase(true);

            Vector2 phase03a_position = new Vector2(9, 0);
            Session.SetBossPhase(2400, 45, false);

            // Transition to phase 03a position
            batt.NoClip = true;
            batt.Path = new WaypointPath(Ease.CubeOut, batt.Position, phase03a_position);
            batt.Path.Next(3.0f);
            yield return new WaitForPath(batt);

            batt.NoClip = false;
            // Unlike every other SetAutoFire here the third argument is false, and firing is
            // switched by PlayAutoFire and PauseAutoFire in the loop. The random walk stays inside
            // the box from (8, −2) to (10, 2).
            batt.SetAutoFire(0.08f + (1 - Session.Rank) * .08f, battPhase03a, false, true);
            batt.Path = new RandomWalkPath(batt.Position, new Vector2(8, -2), new Vector2(10, 2), 1, Ease.CubeOut);

            for (;;)
            {
                // BulletSpeedPrevious is set to 0.5 before every PlayAutoFire, so each 1-second
                // burst starts from that value. Afterwards autofire pauses, one battPhase03b
                // volley is fired directly, and the loop waits 2 seconds.
                batt.BulletSpeedPrevious = 0.5f;
                batt.PlayAutoFire();
                batt.Spin();
                batt.Path.Next(0.8f);
                yield return BossWait[batt, 1.0f];
                if (batt.IsPhaseComplete) break;

                batt.PauseAutoFire();
                BulletManager.Fire(battPhase03b, batt);
                yield return BossWait[batt, 2.0f];
                if (batt.IsPhaseComplete) break;
            }

            // Win sequence: the boss is ended and a dummy set, and a path off to (14, −2) is
            // assigned but not started; Next(2) runs only after the victory dialogue, so Batt
            // stays in place while talking.
            Session.EndBossPhase(true);
            Session.EndBoss();
            Session.SetBossDummy();

            batt.Path = new WaypointPath(Ease.CubeOut, batt.Position, new Vector2(14, -2));

            yield return Wait[2];

            Session.ShowDialogue(dialogueBattWin);
            yield return null;

            batt.Path.Next(2);

            yield return Wait[3];

            // The battle itself closes only after Batt has had 3 seconds to leave.
            Session.EndBossPhase(false);
            Session.EndBossBattle();

            yield return Wait[3];

            // --- Waves before Samantha

            {
                // Mirror in Y of the earlier white-cat zigzag: from (12, −5) up to (4, 5).
                List<Vector2> points = new List<Vector2>();

                points.Add(new Vector2(12, -5));
                points.Add(new Vector2(8, -3.3f));
                points.Add(new Vector2(10, -1));
                points.Add(new Vector2(6, 1));
                points.Add(new Vector2(8, 3.3f));
                points.Add(new Vector2(4, 5));

                for (int i = 0; i < 6; i++)
                {
                    Enemy enemy = Session.AddEnemy<MajinNekoWhite>(bigCatHealth, new WaypointPath(Ease.QuadInOut, points));
                    Session.ScriptManager.Execute(new Behavior3(enemy, i * 1.25f, 2.5f, 1.0f, .7f + (1 - Session.Rank) * .9f, minionCat06));
                }
            }

            yield return Wait[3];

            {
                // A ten-point descending zigzag from (12, 4) to (8, −4), shared by seven red cats
                // and one corgi. Behavior4's last argument staggers the cats by 0.3 (0 to 1.8),
                // and the corgi takes .3 × 7 = 2.1, the next step, so it follows as the eighth in
                // line.
                List<Vector2> points = new List<Vector2>();

                points.Add(new Vector2(12, 4));
                points.Add(new Vector2(10.7f, 2.68f));
                points.Add(new Vector2(12.3f, 1.54f));
                points.Add(new Vector2(9.66f, 0.90f));
                points.Add(new Vector2(11.32f, -0.21f));
                points.Add(new Vector2(8.40f, -1.13f));
                points.Add(new Vector2(10.41f, -1.87f));
                points.Add(new Vector2(7.54f, -2.80f));
                points.Add(new Vector2(9.69f, -3.55f));
                points.Add(new Vector2(8.00f, -4));

                for (int i = 0; i < 7; i++)
                {
                    {
                        Enemy enemy = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.QuadInOut, points));
                        Session.ScriptManager.Execute(new Behavior4(enemy, 1.0f, 1.0f, 0, .5f, minionCat05, i * .3f));
                    }
                }

                {
                    Enemy enemy = Session.AddEnemy<TechnoCorgi>(corgiHealth, new WaypointPath(Ease.QuadInOut, points));
                    Session.ScriptManager.Execute(new Behavior4(enemy, 1.0f, 1.0f, 0, .16f + (1 - Session.Rank) * .34f, corgiCoverage01, .3f * 7));
                    // The corgi gets the same two-turn BulletDirectionStored sweep as the
                    // rectangle corgis, attached after its behaviour has started.
                    enemy.Add(new Interpolator(4, InterpolatorMode.Repeat, i => ((TechnoCorgi)i.Tag).BulletDirectionStored = i.Value * 2 * MathHelper.TwoPi) { Tag = enemy });
                }
            }

            yield return Wait[4];

            // Five blue cats fanned leftward: 12 − 1.5i sets each centre X (12, 10.5, 9, 7.5, 6),
            // and the path runs from one unit right of it at Y −4, through the centre, to one unit
            // left at Y 4, with the dip deepening 0.2 per cat (−0.9 to −1.7). For i = 4: (7, −4),
            // (6, −1.7), (5, 4). Behavior1's second argument runs 0.5 to 1.3.
            for (int i = 0; i < 5; i++)
            {
                Enemy enemy = Session.AddEnemy<MajinNekoBlue>(blueCatHealth, new WaypointPath(Ease.CubeOut, new Vector2(12 - 3f * i / 2 + 1, -4), new Vector2(12 - 3f * i / 2 + 0, -0.9f - i / 5.0f), new Vector2(12 - 3f * i / 2 - 1, 4)));
                Session.ScriptManager.Execute(new Behavior1(enemy, 0.5f + i / 5.0f, 1.0f, 3.5f, 2.0f, minionCat04));
            }

            yield return Wait[3];

            {
                var points = new List<Vector2> { new Vector2(12, 5), new Vector2(8, 3.3f), new Vector2(10, 1), new Vector2(6, -1), new Vector2(8, -3.3f), new Vector2(4, -5) };

                for (int i = 0; i < 6; i++)
                {
                    Enemy enemy = Session.AddEnemy<MajinNekoWhite>(bigCatHealth, new WaypointPath(Ease.QuadInOut, points));
                    Session.ScriptManager.Execute(new Behavior3(enemy, i * 1.25f, 2.5f, 1.0f, .7f + (1 - Session.Rank) * .9f, minionCat06));
                }
            }

            yield return Wait[3];

            // Same fan mirrored: entering at Y 4 and leaving at Y −4.
            for (int i = 0; i < 5; i++)
            {
                Enemy enemy = Session.AddEnemy<MajinNekoBlue>(blueCatHealth, new WaypointPath(Ease.CubeOut, new Vector2(12 - 3f * i / 2 + 1, 4), new Vector2(12 - 3f * i / 2 + 0, 0.9f + i / 5.0f), new Vector2(12 - 3f * i / 2 - 1, -4)));
                Session.ScriptManager.Execute(new Behavior1(enemy, 0.5f + i / 5.0f, 1.0f, 3.5f, 2.0f, minionCat04));
            }

            yield return Wait[4];

            {
                // Thirty-six more hand-placed stopping points under the same sign rule, so each
                // cat enters from the edge on its point's side and leaves through the other. Every
                // Y here is non-zero, including (10.79, 0.02), which counts as above. Behavior1's
                // second argument runs 0 to 3.5.
                List<Vector2> points = new List<Vector2>();
                points.Add(new Vector2(10.70f, -3.01f));
                points.Add(new Vector2(9.28f, -2.17f));
                points.Add(new Vector2(10.10f, -1.42f));
                points.Add(new Vector2(10.70f, -0.97f));
                points.Add(new Vector2(10.73f, -0.32f));
                points.Add(new Vector2(9.85f, 0.71f));
                points.Add(new Vector2(9.44f, 1.06f));
                points.Add(new Vector2(9.20f, 1.77f));
                points.Add(new Vector2(9.94f, 2.34f));
                points.Add(new Vector2(10.99f, 2.66f));
                points.Add(new Vector2(10.44f, 2.97f));
                points.Add(new Vector2(9.67f, 2.69f));
                points.Add(new Vector2(9.94f, 2.08f));
                points.Add(new Vector2(10.63f, 1.43f));
                points.Add(new Vector2(10.86f, 0.77f));
                points.Add(new Vector2(10.36f, 0.15f));
                points.Add(new Vector2(9.9f, -0.36f));
                points.Add(new Vector2(9.83f, -1.22f));
                points.Add(new Vector2(10.29f, -1.86f));
                points.Add(new Vector2(10.43f, -3.07f));
                points.Add(new Vector2(9.84f, -2.69f));
                points.Add(new Vector2(9.83f, -2.05f));
                points.Add(new Vector2(10.63f, -1.08f));
                points.Add(new Vector2(10.79f, 0.02f));
                points.Add(new Vector2(10.12f, 0.74f));
                points.Add(new Vector2(9.79f, 1.38f));
                points.Add(new Vector2(10.01f, 2.33f));
                points.Add(new Vector2(10.61f, 2.62f));
                points.Add(new Vector2(10.68f, 2.32f));
                points.Add(new Vector2(9.91f, 1.62f));
                points.Add(new Vector2(9.23f, 0.77f));
                points.Add(new Vector2(9.31f, -0.13f));
                points.Add(new Vector2(10.37f, -1.23f));
                points.Add(new Vector2(10.9f, -1.96f));
                points.Add(new Vector2(10.58f, -2.59f));
                points.Add(new Vector2(9.43f, -3.17f));

                for (int i = 0; i < points.Count; i++)
                {
                    float s = Math.Sign(points[i].Y);
                    Enemy enemy = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.CubeOut, new Vector2(points[i].X, s * 4.5f), points[i], new Vector2(points[i].X, -s * 4.5f)));
                    Session.ScriptManager.Execute(new Behavior1(enemy, i * .1f, 1.0f, 5.0f, .5f, minionCat05));
                }
            }

            yield return Wait[2];

            // The two blue fans are replayed back to back with only 2 seconds between them, the Y
            // 4 entry first this time.
            for (int i = 0; i < 5; i++)
            {
                Enemy enemy = Session.AddEnemy<MajinNekoBlue>(blueCatHealth, new WaypointPath(Ease.CubeOut, new Vector2(12 - 3f * i / 2 + 1, 4), new Vector2(12 - 3f * i / 2 + 0, 0.9f + i / 5.0f), new Vector2(12 - 3f * i / 2 - 1, -4)));
                Session.ScriptManager.Execute(new Behavior1(enemy, 0.5f + i / 5.0f, 1.0f, 3.5f, 2.0f, minionCat04));
            }

            yield return Wait[2];

            for (int i = 0; i < 5; i++)
            {
                Enemy enemy = Session.AddEnemy<MajinNekoBlue>(blueCatHealth, new WaypointPath(Ease.CubeOut, new Vector2(12 - 3f * i / 2 + 1, -4), new Vector2(12 - 3f * i / 2 + 0, -0.9f - i / 5.0f), new Vector2(12 - 3f * i / 2 - 1, 4)));
                Session.ScriptManager.Execute(new Behavior1(enemy, 0.5f + i / 5.0f, 1.0f, 3.5f, 2.0f, minionCat04));
            }

            yield return Wait[2];

            {
                // Replays the first thirty-point red-cat set unchanged.
                List<Vector2> points = new List<Vector2>();
                points.Add(new Vector2(9.24f, 2.10f));
                points.Add(new Vector2(9.70f, -2.04f));
                points.Add(new Vector2(9.81f, 2.36f));
                points.Add(new Vector2(9.19f, -1.39f));
                points.Add(new Vector2(9.76f, 1.38f));
                points.Add(new Vector2(9.27f, -2.99f));
                points.Add(new Vector2(9.18f, 2.72f));
                points.Add(new Vector2(9.95f, -1.41f));
                points.Add(new Vector2(8.85f, 1.23f));
                points.Add(new Vector2(10.17f, -2.78f));
                points.Add(new Vector2(10.37f, 2.86f));
                points.Add(new Vector2(8.84f, -2.16f));
                points.Add(new Vector2(8.65f, 2.12f));
                points.Add(new Vector2(8.66f, -1.32f));
                points.Add(new Vector2(10.30f, 1.74f));
                points.Add(new Vector2(10.64f, -2.13f));
                points.Add(new Vector2(8.64f, 2.83f));
                points.Add(new Vector2(8.45f, -3.04f));
                points.Add(new Vector2(9.66f, 2.99f));
                points.Add(new Vector2(10.5f, -1.37f));
                points.Add(new Vector2(10.63f, 1.25f));
                points.Add(new Vector2(10.68f, -2.86f));
                points.Add(new Vector2(10.91f, 2.48f));
                points.Add(new Vector2(9.20f, -2.40f));
                points.Add(new Vector2(9.20f, 1.59f));
                points.Add(new Vector2(8.41f, -2.45f));
                points.Add(new Vector2(8.36f, 1.15f));
                points.Add(new Vector2(9.79f, -2.94f));
                points.Add(new Vector2(9.76f, 1.94f));
                points.Add(new Vector2(10.10f, -2.18f));

                for (int i = 0; i < points.Count; i++)
                {
                    float s = Math.Sign(points[i].Y);
                    Enemy enemy = Session.AddEnemy<MajinNekoRed>(catHealth, new WaypointPath(Ease.CubeOut, new Vector2(points[i].X, s * 4.5f), points[i], new Vector2(points[i].X, -s * 4.5f)));
                    Session.ScriptManager.Execute(new Behavior1(enemy, i * .1f, 1.0f, 5.0f, .5f, minionCat05));
                }
            }

            // As before Batt, a 12-second wait lets the waves finish before enemy bullets are
            // cleared.
            yield return Wait[12];

            // Clear remaining enemy bullets
            BulletManager.Clear(Owner.Enemy);

            // --- Samantha ---

            Session.Scene.Add(samanthaBackground);
            // The backdrop sprites go on the overlay layer, not on the BackgroundLayer used by the
            // library layers.
            Session.Scene.OverlayLayer.Add(samanthaBG);
            Session.Scene.OverlayLayer.Add(samanthaOverlay);
            
            // This StartBossBattle call also passes samanthaSwipe, which Batt's call did not.
            Session.StartBossBattle(samantha, samanthaSwipe);
            Session.SetBossDummy();
            samantha.Path = new WaypointPath(Ease.CubeOut, new Vector2(14, 1), new Vector2(9, 0));
            samantha.Path.Next(2);

            yield return Wait[3];
      
            Session.ShowDialogue(dialogueSamanthaMeet);
            yield return null;

            // --- Samantha: Phase 1

            Session.EndBossPhase(false);
            // Her boss music replaces the stage cue only when the fight proper begins, after the
            // meeting dialogue.
            Session.BeginBoss("Samantha Clementine", dialogueSamanthaLose);
            AudioManager.PlayCue("Stage03Boss");

            Vector2 samanthaTx01a_position = new Vector2(10, 0);
            // Phase 1 is a move to (10, 0) followed by one autofire pattern at a fixed 2.0 with no
            // rank term, waiting on WaitForPhase.
            Session.SetBossPhase(2200, 30, false);

            // Transition to phase 1 position
            samantha.NoClip = true;
            samantha.Path = new WaypointPath(Ease.CubeOut, samantha.Position, samanthaTx01a_position);
            samantha.Path.Next(2.0f);
            yield return new WaitForPath(samantha);

            samantha.NoClip = false;
            samantha.SetAutoFire(2.0f, samanthaPhase01, true, true);
            yield return new WaitForPhase(samantha);

            // --- Samantha: Phase 2

            Session.EndBossPhase(true);
            // The boss background composite fades in via an interpolator of length 3 on QuadInOut;
            // it is attached to the background entity, not to Samantha. Phase 4 sets Amount back
            // to 0 at once and phase 5 fades it in again.
            background.Add(new Interpolator(3, Ease.QuadInOut, i => { Session.Scene.BossBgComposite.Amount = i.Value; }));

            Vector2 samanthaTx02a_position = new Vector2(10, 0);
            // SetBossPhase's third argument is true here, in phases 3, 5 and 6, and false in both
            // bosses' first phases and in Samantha's phase 4.
            Session.SetBossPhase(4000, 45, true);

            // Transition to phase 2 position
            samantha.NoClip = true;
            samantha.Path = new WaypointPath(Ease.CubeOut, samantha.Position, samanthaTx02a_position);
            samantha.Path.Next(2.0f);
            yield return new WaitForPath(samantha);
            samantha.NoClip = false;

            // Slow random walk in the box (8, −2.2) to (10, 2.2). Each pass moves, waits 3 seconds
            // and only then fires one samanthaPhase02a volley, so the first volley comes after the
            // first wait and a phase ending during a wait skips that volley.
            samantha.Path = new RandomWalkPath(samantha.Position, new Vector2(8, -2.2f), new Vector2(10, 2.2f), 0.3f, Ease.Linear);

            for (;;)
            {
                samantha.Path.Next(1.0f);
                yield return BossWait[samantha, 3.0f];
                if (samantha.IsPhaseComplete)
                {
                    break;
                }

                BulletManager.Fire(samanthaPhase02a, samantha);
            }

            // --- Samantha: Phase 3

            Session.EndBossPhase(3, true);
            // The three-argument EndBossPhase overload and an (8, 6) camera quake mark the
            // transitions into phases 3, 4 and 6 and the end of phase 6.
            Session.Scene.MainCamera.SetQuake(8, 6);

            Vector2 samanthaTx03a_position = new Vector2(9, 0);
            Session.SetBossPhase(4000, 45, true);

            // Transition to phase 3 position
            samantha.NoClip = true;
            samantha.Path = new WaypointPath(Ease.CubeOut, samantha.Position, samanthaTx03a_position);
            samantha.Path.Next(2.0f);
            yield return new WaitForPath(samantha);
            samantha.NoClip = false;

            // Six-node loop swinging from (9, 0) out to (11, ±3.2) and across to X 2 on each side;
            // each pass of the loop below calls Next four times.
            samantha.Path = new WaypointLoop(Ease.CircInOut,
                    new Vector2(9, 0),
                    new Vector2(11, -3.2f),
                    new Vector2( 2, -3.0f),
                    new Vector2(9, 0),
                    new Vector2(11, 3.2f),
                    new Vector2( 2, 3.0f));

            // One pass: fire samanthaPhase03a for 3 seconds standing still, pause and move for 1,
            // fire samanthaPhase03b while moving for 2.5, then pause and move with a 3-second
            // wait, 9.5 seconds in all. The 03a rank term ranges 0.28 to 0.08 and the 03b term
            // 0.08 to 0.04.
            for (;;)
            {
                samantha.SetAutoFire(0.08f + (1 - Session.Rank) * .2f, samanthaPhase03a, true, true);
                yield return BossWait[samantha, 3.0f];
                if (samantha.IsPhaseComplete)
                {
                    break;
                }

                samantha.PauseAutoFire();
                samantha.Path.Next(1.0f);
                yield return BossWait[samantha, 1.0f];
                if (samantha.IsPhaseComplete)
                {
                    break;
                }

                samantha.SetAutoFire(0.04f + (1 - Session.Rank) * .04f, samanthaPhase03b, true, true);
                samantha.Path.Next(2.5f);
                yield return BossWait[samantha, 2.5f];
                if (samantha.IsPhaseComplete)
                {
                    break;
                }

                samantha.PauseAutoFire();
                samantha.Path.Next(2.0f);
                yield return BossWait[samantha, 3.0f];
                if (samantha.IsPhaseComplete)
                {
                    break;
                }
            }

            // --- Samantha: Phase 4

            Session.EndBossPhase(3, true);
            Session.Scene.MainCamera.SetQuake(8, 6);
            // Amount is cleared at once here rather than faded, and the background reverses to
            // scroll at (−3, 0).
            Session.Scene.BossBgComposite.Amount = 0;

            // Change Background Scroll
            SetScroll(background, new Vector2(-3f, 0));

            Vector2 samanthaTx04a_position = new Vector2(9, 0);
            Session.SetBossPhase(2200, 30, false);

            // Transition to phase 4 position
            samantha.NoClip = true;
            samantha.Path = new WaypointPath(Ease.CubeOut, samantha.Position, samanthaTx04a_position);
            samantha.Path.Next(2.0f);
            yield return new WaitForPath(samantha);
            samantha.NoClip = false;

            // Autofire with samanthaPhase04a runs for the whole phase; on top of it, after each
            // 3-second wait the loop fires one samanthaPhase01 volley, reusing the phase 1 pattern
            // as a single shot.
            samantha.Path = new RandomWalkPath(samantha.Position, new Vector2(9, -2), new Vector2(11, 2), 0.5f, Ease.CircInOut);
            samantha.SetAutoFire(0.05f + (1 - Session.Rank) * .15f, samanthaPhase04a, true, true);

            for (;;)
            {
                samantha.Path.Next(1.0f);
                yield return BossWait[samantha, 3.0f];
                if (samantha.IsPhaseComplete)
                {
                    break;
                }

                BulletManager.Fire(samanthaPhase01, samantha);
            }

            // --- Samantha: Phase 5

            Session.EndBossPhase(true);
            background.Add(new Interpolator(3, Ease.QuadInOut, i => { Session.Scene.BossBgComposite.Amount = i.Value; }));

            Vector2 samanthaTx05a_position = new Vector2(10, 0);
            Session.SetBossPhase(2200, 45, true);

            // Transition to phase 5 position
            samantha.NoClip = true;
            samantha.Path = new WaypointPath(Ease.CubeOut, samantha.Position, samanthaTx05a_position);
            samantha.Path.Next(2.0f);
            yield return new WaitForPath(samantha);
            samantha.NoClip = false;

            // Linear four-node loop between (10, 0) and (8, ±2). Each pass fires one
            // samanthaPhase05a volley at its start, before the completion check, then moves with
            // Next(3) and waits 4.
            samantha.Path = new WaypointLoop(Ease.Linear, new Vector2(10, 0), new Vector2(8, -2), new Vector2(10, 0), new Vector2(8, 2));

            for (;;)
            {
                BulletManager.Fire(samanthaPhase05a, samantha);
                samantha.Path.Next(3.0f);
                yield return BossWait[samantha, 4.0f];
                if (samantha.IsPhaseComplete)
                {
                    break;
                }
            }

            // --- Samantha: Phase 6

            Session.EndBossPhase(3, true);
            Session.Scene.MainCamera.SetQuake(8, 6);

            Vector2 samanthaTx06a_position = new Vector2(9, 0);
            // The largest SetBossPhase, (5000, 60, true). Samantha starts gliding to (9, 0), but
            // instead of WaitForPath the script waits a fixed 2 seconds while Batt is brought
            // back, then clears her NoClip.
            Session.SetBossPhase(5000, 60, true);

            // Transition to phase 6 position
            samantha.NoClip = true;
            samantha.Path = new WaypointPath(Ease.CubeOut, samantha.Position, samanthaTx06a_position);
            samantha.Path.Next(2.0f);

            // Batt Returns!!!
            batt.NoClip = true;
            // Batt is added to the scene with NoClip set and handed to a SamanthaPhase06Batt
            // command, started through the script manager with the samanthaPhase06b pattern.
            Session.Scene.Add(batt);
            Session.ScriptManager.Execute(new SamanthaPhase06Batt(batt, samanthaPhase06b));
            yield return Wait[2];

            samantha.NoClip = false;
            // Samantha's walk box spans Y −0.5 to 2.5 while Batt's looping path keeps to Y −3 to
            // −2.6, so the two stay apart in Y. She autofires samanthaPhase06a at a fixed 0.35,
            // and the loop only moves and waits for the phase to end.
            samantha.Path = new RandomWalkPath(samantha.Position, new Vector2(9, -0.5f), new Vector2(11, 2.5f), 0.5f, Ease.CubeOut);
            samantha.SetAutoFire(0.35f, samanthaPhase06a, true, true);

            for (;;)
            {
                samantha.Path.Next(2.0f);
                yield return BossWait[samantha, 4.0f];
                if (samantha.IsPhaseComplete)
                {
                    break;
                }
            }

            // Batt is removed before the phase and the boss are ended; SamanthaPhase06Batt
            // subscribed to Batt's NotifyRemoved event in its constructor.
            batt.RemoveSelf(); // Cleanup

            Session.EndBossPhase(3, true);
            Session.Scene.MainCamera.SetQuake(8, 6);
            Session.Scene.BossBgComposite.Amount = 0;

            // Restores the constructor's (1, 0) scroll after the reversal in phase 4.
            SetScroll(background, new Vector2(1, 0));

            Session.EndBoss();
            Session.SetBossDummy();

            // Same win pattern as Batt's: an exit path to (14, −1) is assigned, the dialogue plays
            // with the Stage03Talk cue, and only then does Next(2) send her off.
            samantha.Path = new WaypointPath(Ease.CubeOut, samantha.Position, new Vector2(14, -1));

            yield return Wait[2];

            Session.ShowDialogue(dialogueSamanthaWin, "Stage03Talk");
            yield return null;

            samantha.Path.Next(2);

            yield return Wait[3];

            // The battle closes 3 seconds after she leaves, then the scene fades out and the final
            // 3-second wait ends the stage coroutine.
            Session.EndBossPhase(false);
            Session.EndBossBattle();

            yield return Wait[1];

            // --- End Stage

            Session.Scene.FadeOut();

            yield return Wait[3];
        }

        /// <summary>
        /// Command that flies Batt during Samantha's sixth phase. It keeps the Batt and bullet
        /// pattern it is given, subscribes OnNotifyRemoved to Batt's NotifyRemoved event when
        /// constructed and unsubscribes in Dispose, so the handler stays attached until Dispose
        /// runs.
        /// </summary>
        private class SamanthaPhase06Batt : Command
        {
            private Batt batt;
            private BulletDefinition bullet;

            public SamanthaPhase06Batt(Batt batt, BulletDefinition bullet)
            {
                this.batt   = batt;
                this.bullet = bullet;

                batt.NotifyRemoved += OnNotifyRemoved;
            }

            /// <summary>
            /// Batt spawns and takes a two-leg path, in to (10, −1) and out to (14, −3), with
            /// TongueOut played between the legs. From (14, −3) it loops across to X −1.2 and back
            /// along Y −3 to −2.6, autofiring the given pattern. The loop has no exit of its own.
            /// </summary>
            public override IEnumerator<IInstruction> Execute()
            {
                batt.Path = new WaypointPath(Ease.CubeOut, new Vector2(11, -3), new Vector2(10, -1), new Vector2(14, -3));
                batt.Spawn();
                batt.Path.Next(1);

                yield return new WaitForSeconds(1);

                batt.Sprite.Play("TongueOut");
                batt.Path.Next(2);

                yield return new WaitForSeconds(2);

                batt.Path = new WaypointLoop(Ease.QuadInOut,
                    new Vector2(14, -3), new Vector2(4, -2.6f), new Vector2(-1.2f, -3), new Vector2(10, -2.6f));

                batt.SetAutoFire(0.3f, bullet, true, true);

                for (;;)
                {
                    // Before each leg, r is 1 minus a QuintOut ease of the lower of
                    // Session.BossTimeNormal and the current boss's HealthAmount. When r is 0 the
                    // fire rate is 0.25 + (1 − Rank) × 0.2 and the leg uses Next(3); when r is 1
                    // the rate drops to 0.03 + (1 − Rank) × 0.2 with Next(0.5). WaitForPathNode
                    // then holds until Batt reaches the node before the values are recomputed.
                    float r = 1 - Easing.Transform(Ease.QuintOut, MathHelper.Min(Session.BossTimeNormal, Session.CurrentBoss.HealthAmount));
                    batt.AutoFireRate = 0.25f - r * 0.22f + (1-Session.Rank) * 0.2f;
                    batt.Path.Next(3 - r * 2.5f);
                    yield return new WaitForPathNode(batt);
                }
            }

            public override void Dispose()
            {
                batt.NotifyRemoved -= OnNotifyRemoved;
            }
        }
    }
}
