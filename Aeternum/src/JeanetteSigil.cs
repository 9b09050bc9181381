/*
 * Shows an enemy as three additively blended rings that start transparent, fade in while spawning
 * and spin at different speeds. A pulse makes the rings swell and settle back. Added puts the
 * rings into the scene's main layer and starts a pulse of 2 time units. Update runs the rotation
 * and the pulse countdown. SweepInterpolatorUpdate takes an Interpolator and turns its value into
 * BulletDirection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    internal class JeanetteSigil : Enemy
    {
        public JeanetteSigil()
        {
            Scale = new Vector2(2);

            // The origin at half of 54 makes the ring spin about the centre of its 54-by-54 source
            // rectangle; ring2 and ring3 likewise spin about their own origin.
            ring1 = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>("Textures\\Sprites\\enemies"), new Vector2(54 / 2.0f))
            {
                Depth = -20,
                Color = Color.Transparent,
                SamplerState = SamplerState.PointClamp,
                BlendState = BlendState.Additive,
                SourceRectangle = new Rectangle(300, 140, 54, 54),
            };

            Add(ring1);

            ring2 = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>("Textures\\Sprites\\enemies"), new Vector2(48 / 2.0f))
            {
                Depth = -21,
                Color = Color.Transparent,
                SamplerState = SamplerState.PointClamp,
                BlendState = BlendState.Additive,
                SourceRectangle = new Rectangle(464, 398, 48, 48),
            };

            Add(ring2);

            ring3 = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>("Textures\\Sprites\\enemies"), new Vector2(13, 15))
            {
                Depth = -22,
                Color = Color.Transparent,
                SamplerState = SamplerState.PointClamp,
                BlendState = BlendState.Additive,
                SourceRectangle = new Rectangle(354, 70, 30, 30),
            };

            Add(ring3);
        }

        /// <summary>
        /// Depths -20, -21 and -22 give the three rings a fixed draw order.
        /// </summary>
        private Sprite ring1;
        private Sprite ring2;
        private Sprite ring3;
        private float pulseTimer;
        private float pulseTimespan;

        public override void Added()
        {
            base.Added();

            Scene.MainLayer.Add(ring1);
            Scene.MainLayer.Add(ring2);
            Scene.MainLayer.Add(ring3);

            Pulse(2);
        }

        public override void OnSpawning()
        {
            // Each ring's alpha follows SpawnAmount eased by SineIn, up to its own ceiling of 0.8,
            // 0.9 or 0.7.
            ring1.Color = Color.White * 0.8f * Easing.Transform(Ease.SineIn, SpawnAmount);
            ring2.Color = Color.White * 0.9f * Easing.Transform(Ease.SineIn, SpawnAmount);
            ring3.Color = Color.White * 0.7f * Easing.Transform(Ease.SineIn, SpawnAmount);
        }

        public override void Update()
        {
            base.Update();

            // Spin rates are 0.5, -3 and 8 radians per time unit; WrapAngle keeps each angle
            // inside minus pi to pi so it never grows without bound.
            ring1.Rotation = MathHelper.WrapAngle(ring1.Rotation + Scene.Elapsed * 0.5f);
            ring2.Rotation = MathHelper.WrapAngle(ring2.Rotation - Scene.Elapsed * 3.0f);
            ring3.Rotation = MathHelper.WrapAngle(ring3.Rotation + Scene.Elapsed * 8.0f);

            // A positive timer means a pulse is running. Pulse(0) or a negative time skips this
            // block, which also avoids dividing by a zero pulseTimespan below.
            if (pulseTimer > 0)
            {
                pulseTimer -= Scene.Elapsed;

                // On the frame the timer crosses zero it is clamped and every ring is set back to
                // scale 1, so the rings end exactly at rest.
                if (pulseTimer < 0)
                {
                    pulseTimer = 0;

                    ring1.Scale = Vector2.One;
                    ring2.Scale = Vector2.One;
                    ring3.Scale = Vector2.One;
                }
                else
                {
                    // pulseTimer / pulseTimespan falls from 1 to 0. Each ring passes a different
                    // index (0, 1, 2 of 3) to Easing.Step, so from the same progress they get
                    // different amounts. BackOut then eases this toward peaks of 1.3, 1.35 and
                    // 1.28.
                    ring3.Scale = Vector2.Lerp(Vector2.One, new Vector2(1.3f), Easing.Transform(Ease.BackOut, Easing.Step(pulseTimer / pulseTimespan, 0, 3, 0.7f)));
                    ring2.Scale = Vector2.Lerp(Vector2.One, new Vector2(1.35f), Easing.Transform(Ease.BackOut, Easing.Step(pulseTimer / pulseTimespan, 1, 3, 0.7f)));
                    ring1.Scale = Vector2.Lerp(Vector2.One, new Vector2(1.28f), Easing.Transform(Ease.BackOut, Easing.Step(pulseTimer / pulseTimespan, 2, 3, 0.7f)));
                }
            }
        }

        public void SweepInterpolatorUpdate(Interpolator i)
        {
            // A full cycle of i.Value from 0 to 1 swings the direction around pi by up to pi/16. A
            // value of 0 gives pi, and 0.25 gives pi + pi/16.
            BulletDirection = (float) Math.Sin(i.Value * MathHelper.TwoPi) * MathHelper.Pi * 0.0625f + MathHelper.Pi;
        }

        public void Pulse(float time)
        {
            // The total span is kept so Update can turn the remaining time into a 0 to 1 progress.
            pulseTimer = pulseTimespan = time;
        }
    }
}
