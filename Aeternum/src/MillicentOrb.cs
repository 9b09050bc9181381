/*
 * Shows an enemy as a single sprite whose colour fades in over a 1.5 spawn duration while star
 * particles play around it. OnSpawning emits particles at the orb every spawning frame and sets
 * Color from the eased SpawnAmount. Added puts the particle effect and sprite into the scene's
 * main layer. Update only advances a wrapped timer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Particles;
using IxteTia.Escapement.Utility;
using Range = IxteTia.Escapement.Utility.Range;

namespace IxteTia.Aeternum
{
    internal class MillicentOrb : Enemy
    {
        public MillicentOrb()
        {
            SpawnDuration = 1.5f;

            // Starts fully transparent, so the orb is invisible until OnSpawning raises Color.
            Color = Color.Transparent;
            Radius = 0.2f;

            // Stars start on the shell of a 0.75-radius circle with a speed of -5 and Radiate set,
            // while DampingModifier(4) slows them. Colour shifts from pale yellow to red, and
            // scale shrinks from 0.3 to zero under BackIn.
            spawnParticle = new ParticleEffect
            {
                Depth = -50,

                Emitters = new System.Collections.Generic.List<Emitter>
                {
                    new CircleEmitter
                    {
                        MaxTime = 2,
                        EmitRate = 0.06f,
                        EmitQuantity = 1,

                        Texture = AeternumGame.GlobalContent.Load<Texture2D>("Textures\\Particles\\star"),
                        Color = Color.White,

                        Speed = new Range(-5),
                        Scale = new Range(0.3f),
                        Rotation = new Range(0, MathHelper.Pi),
                        RotationVelocity = new Range(-1, 1),

                        Modifiers = new ModifierCollection
                        {
                            new ColorInterpolator(new Vector3(1, 0.88f, 0.66f), new Vector3(1, 0, 0), Ease.QuadOut),
                            new ScaleInterpolator(new Vector2(0.3f), Vector2.Zero, Ease.BackIn),
                            new DampingModifier(4),
                        },

                        Radius = 0.75f,
                        Shell = true,
                        Radiate = true
                    }
                }
            };

            Add(spawnParticle);

            sprite = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>("Textures\\Sprites\\enemies"))
            {
                SamplerState = SamplerState.PointClamp,
                SourceRectangle = new Rectangle(400, 210, 30, 30),
                Origin = new Vector2(15, 15)
            };

            Add(sprite);
        }

        public override void OnSpawning()
        {
            base.OnSpawning();

            spawnParticle.Emit(Position);

            // Color is multiplied in all four channels by SineOut of SpawnAmount, so it rises from
            // transparent toward opaque white.
            Color = Color.White * Easing.Transform(Ease.SineOut, SpawnAmount);
        }

        public override void Added()
        {
            base.Added();

            Scene.MainLayer.Add(spawnParticle);
            Scene.MainLayer.Add(sprite);
        }

        public override void Update()
        {
            base.Update();

            // Wrapping keeps squashTime between minus pi and pi however long the orb lives.
            squashTime = MathHelper.WrapAngle(squashTime + Scene.Elapsed);
        }

        private float squashTime;
        private Sprite sprite;
        private ParticleEffect spawnParticle;
    }
}
