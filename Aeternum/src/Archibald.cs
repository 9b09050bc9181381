/*
 * Builds a boss from a bubble particle effect and five layered sprites, then animates them every
 * frame. The constructor loads and adds each part. Added then puts each part into the scene's main
 * layer, because that needs Scene. Update runs on one accumulated timer: cosine and sine waves
 * squash the body, mantle and head. The pupil is shifted toward the bullet target, and a random
 * countdown replays the eyelid animation.
 */
using System;
using Microsoft.Xna.Framework;
using IxteTia.Escapement;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Particles;
using IxteTia.Escapement.Utility;
using Range = IxteTia.Escapement.Utility.Range;

namespace IxteTia.Aeternum
{
    internal class Archibald : Boss
    {
        public Archibald(Microsoft.Xna.Framework.Content.ContentManager content)
        {
            // The first blink waits 3 units of Scene.Elapsed; later gaps are drawn at random
            // between 3 and 6.
            blinkTime = 3;

            Radius = 0.5f;

            // Bubbles fade from dark blue to cornflower blue while alpha eases from 1 to 0; Update
            // calls Emit every frame at the boss position.
            bubbles = new ParticleEffect
            {
                Depth = -150,
                EmitOffset = new Vector2(0.25f, 0),

                Emitters = new System.Collections.Generic.List<Emitter>()
                {
                    new ConeEmitter
                    {
                        MaxTime = 2,
                        EmitRate = 0.1f,
                        EmitQuantity = 5,

                        BlendState = Microsoft.Xna.Framework.Graphics.BlendState.Additive,
                        Texture = content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Textures\\Particles\\bubble"),

                        Speed = new Range(2, 4),
                        Scale = new Range(0.1f, 0.5f),

                        Modifiers = new ModifierCollection
                        {
                            new ColorInterpolator(Color.DarkBlue.ToVector3(), Color.CornflowerBlue.ToVector3(), Ease.SineIn),
                            new AlphaInterpolator(1, 0, Ease.QuadOut),
                            new LinearGravityModifier(2, -6),
                        },

                        Direction = new Expression("pi/2"),
                        Spread = new Expression("pi/2"),
                    },
                },
            };

            Add(bubbles);

            // Each part keeps its own field so Update can move, scale or reset it directly;
            // PointClamp keeps the pixel art sharp when scaled.
            Add(arms = content.Load<AnimatedSprite>("Sprites\\ArchibaldArms").Clone(null) as AnimatedSprite);
            arms.SamplerState = Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp;

            Add(head = content.Load<Sprite>("Sprites\\ArchibaldHead").Clone(null) as Sprite);
            head.SamplerState = Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp;

            Add(mantle = content.Load<Sprite>("Sprites\\ArchibaldMantle").Clone(null) as Sprite);
            mantle.SamplerState = Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp;
            // Part offsets are given in pixels and converted to the same meter units as Radius.
            mantle.Position = Global.PixelsToMeters(7, -23);

            Add(pupil = content.Load<Sprite>("Sprites\\ArchibaldPupil").Clone(null) as Sprite);
            pupil.SamplerState = Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp;

            Add(eyelid = content.Load<AnimatedSprite>("Sprites\\ArchibaldEyelid").Clone(null) as AnimatedSprite);
            eyelid.SamplerState = Microsoft.Xna.Framework.Graphics.SamplerState.PointClamp;
            eyelid.Position = Global.PixelsToMeters(23, 0);
        }

        public override void Added()
        {
            base.Added();

            Scene.MainLayer.Add(bubbles);
            Scene.MainLayer.Add(arms);
            Scene.MainLayer.Add(head);
            Scene.MainLayer.Add(mantle);
            Scene.MainLayer.Add(pupil);
            Scene.MainLayer.Add(eyelid);
        }

        private Sprite mantle;
        private Sprite head;
        private Sprite pupil;
        private AnimatedSprite eyelid;
        private AnimatedSprite arms;
        private ParticleEffect bubbles;
        /// <summary>
        /// Accumulated elapsed time that feeds every sine and cosine wave in Update.
        /// </summary>
        private float timer;
        /// <summary>
        /// Countdown to the next blink; reseeded whenever it drops below zero.
        /// </summary>
        private float blinkTime;

        public override void Update()
        {
            base.Update();

            // Guarding against a zero vector matters because normalizing zero length divides by
            // zero and would give the pupil NaN coordinates.
            Vector2 direction = BulletManager.TargetPosition(this) - Position;

            if (direction != Vector2.Zero)
                direction.Normalize();

            timer += Scene.Elapsed;

            blinkTime -= Scene.Elapsed;

            if (blinkTime < 0)
            {
                eyelid.Reset();
                blinkTime = RandomUtil.NextFloat(3, 6);
            }

            // (cos + 1) * 0.5 runs from 0 to 1, so mantle width swings between 1 and 1.05,
            // starting at 1.05 when timer is 0. Rotation swings between -0.06 and 0.01 radians.
            mantle.ScaleX = 1 + (float)(Math.Cos(timer * 10) + 1) * 0.5f * 0.05f;
            mantle.Rotation = (float)(-0.025 + Math.Sin(timer * 10) * 0.035f);

            // Uses a slower frequency (8 against 10), so the head breathes out of step with the
            // mantle, between 0.98 and 1.02 wide.
            head.ScaleX = 1 + (float)Math.Cos(timer * 8) * 0.02f;

            // The 0.22 base offset follows the head's stretch so the pupil stays on the head.
            // Since direction is unit length or zero, the tilt toward the target is at most 0.03
            // either way.
            pupil.Position = new Vector2(0.22f * head.ScaleX + direction.X * 0.03f, direction.Y * 0.03f);

            // X uses sine and Y uses cosine, so the squash alternates between axes around a scale
            // of 2. At timer 0, ScaleX is 1.9625 and ScaleY is 1.925.
            ScaleX = 2 - (float)(Math.Sin(timer * 10) + 1) * 0.5f * 0.075f;
            ScaleY = 2 - (float)(Math.Cos(timer * 10) + 1) * 0.5f * 0.075f;

            bubbles.Emit(Position);
        }
    }
}
