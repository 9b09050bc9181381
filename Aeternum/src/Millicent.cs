/*
 * Boss with an animated sprite and a hanging chain of fifteen orb sprites that is simulated on
 * each update. The chain starts as a straight line between a fixed point and the anchor, and it
 * joins and leaves the main layer along with the boss. Each update applies gravity, Verlet
 * integration and repeated distance constraints, then pins both ends of the chain. Quake kicks the
 * chain sideways and starts a scale pulse along it, and the sprite now and then switches from idle
 * to a blink.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class Millicent : Boss
    {
        /// <summary>
        /// Orb sprite that carries Verlet state. Previous holds last step's position, so velocity
        /// is implied by Position minus Previous.
        /// </summary>
        private class OrbLink : Sprite
        {
            public Vector2 Acceleration = Vector2.Zero;
            public Vector2 Previous = Vector2.Zero;

            public OrbLink()
            {
                this.Scale = new Vector2(2f);
                this.Texture = AeternumGame.GlobalContent.Load<Texture2D>(@"Textures\Sprites\enemies");
                this.SamplerState = SamplerState.PointClamp;
                this.SourceRectangle = new Rectangle(400, 210, 30, 30);
                this.Origin = new Vector2(15, 15);
            }
        }

        private const int orbCount = 15;
        private const float orbDistance = 0.4f;
        private const float orbPulseDuration = 0.5f;

        private float orbPulseTime = 0f;

        private AnimatedSprite sprite;
        public AnimatedSprite Sprite
        {
            get { return sprite; }
        }

        private Vector2 anchor = new Vector2(13.5f, 2f);

        private float chainTime = 0f;
        private List<OrbLink> orbchain;

        /// <summary>
        /// Seconds until a blink may start. It counts down in Update.
        /// </summary>
        private float blinkTime = 3f;

        public Millicent(Vector2 anchor)
        {
            this.anchor = anchor;
            sprite = AeternumGame.GlobalContent.Load<AnimatedSprite>(@"Sprites\Millicent").Clone(null) as AnimatedSprite;

            orbchain = new List<OrbLink>(orbCount);
            for (int i = 0; i < orbCount; i++)
            {
                // Orb i sits at fraction i/(orbCount-1) along the line, so orb 0 is at the fixed
                // start point and orb 14 is at the anchor. Setting Previous equal to Position
                // starts the chain at rest.
                Vector2 position = Vector2.Lerp(new Vector2(14.2f, 0.2f), anchor, (float)i / (orbCount - 1));

                OrbLink link = new OrbLink()
                {
                    Depth = -10 - i,
                    Position = position,
                    Previous = position,
                    Color = Color.Lerp(Color.White, Color.DarkSlateBlue, (float)i / (orbCount - 1))
                };

                orbchain.Add(link);
            }
        }

        public override void Added()
        {
            base.Added();

            for (int i = 0; i < orbCount; i++)
            {
                Scene.MainLayer.Add(orbchain[i]); 
            }

            Add(sprite);
            Scene.MainLayer.Add(sprite);
        }

        public override void Removed()
        {
            for (int i = 0; i < orbCount; i++)
            {
                orbchain[i].RemoveSelf();
            }

            base.Removed();
        }

        public void Quake()
        {
            orbPulseTime = orbPulseDuration;

            for (int i = 0; i < orbCount; i++)
            {
                // Only Position moves, not Previous, so each orb gains an implied sideways
                // velocity of 0.05 per step, which the integration carries forward.
                orbchain[i].X += 0.05f;
            }
        }

        public override void Update()
        {
            base.Update();

            blinkTime -= Scene.Elapsed;
            // A blink starts only at the end of an animation cycle once the countdown has expired.
            // The countdown is reset even when the current animation is not Idle.
            if (sprite.JustCycled && blinkTime <= 0f)
            {
                blinkTime = RandomUtil.NextFloat(2f, 7f);
                if (sprite.CurrentAnimation.Name == "Idle")
                    sprite.Play("Idle-Blink");
            }

            // Apply gravity
            for (int i = 0; i < orbchain.Count; i++)
            {
                orbchain[i].Acceleration.Y = 9.8f;
            }

            // Apply pulse
            if (orbPulseTime > 0f)
            {
                orbPulseTime -= Scene.Elapsed;
                if (orbPulseTime < 0)
                    orbPulseTime = 0f;

                for (int i = 0; i < orbchain.Count; i++)
                {
                    float pulse = Easing.Step(Easing.Transform(Ease.Linear, orbPulseTime / orbPulseDuration), orbCount - 1 - i, orbCount - 1, 0.3f);
                    orbchain[i].Scale = new Vector2(2f + pulse * 1f);
                }
            }

            // Apply Verlet Integration
            foreach (OrbLink link in orbchain)
            {
                float previousX = link.X;
                // Expands to X + 0.99*(X - Previous.X) + a*dt², which is Verlet with 1% velocity
                // damping. With X 1, Previous.X 0.9 and no acceleration, the new X is 1.099.
                link.X += 0.99f * link.X - 0.99f * link.Previous.X + link.Acceleration.X * Scene.Elapsed * Scene.Elapsed;

                float previousY = link.Y;
                link.Y += 0.99f * link.Y - 0.99f * link.Previous.Y + link.Acceleration.Y * Scene.Elapsed * Scene.Elapsed;

                link.Previous.X = previousX;
                link.Previous.Y = previousY;
            }

            // Apply constraints
            for (int i = 0; i < orbCount; i++)
            {
                // Each sweep moves both orbs of every adjacent pair by half the length error along
                // their shared axis, and orbCount sweeps bring the spacing close to orbDistance.
                // Two orbs 0.6 apart have diff 0.2, so each moves 0.1 inward and they end 0.4
                // apart.
                for (int j = 1; j < orbCount; j++)
                {
                    float deltaX = orbchain[j].X - orbchain[j - 1].X;
                    float deltaY = orbchain[j].Y - orbchain[j - 1].Y;

                    float distance = (float)Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                    float diff = distance - orbDistance;

                    orbchain[j].X -= deltaX / distance * 0.5f * diff;
                    orbchain[j].Y -= deltaY / distance * 0.5f * diff;

                    orbchain[j - 1].X += deltaX / distance * 0.5f * diff;
                    orbchain[j - 1].Y += deltaY / distance * 0.5f * diff;
                }
            }

            // Apply anchor
            chainTime = MathHelper.WrapAngle(chainTime + Scene.Elapsed * 2f);
            // Pinning after the constraints overrides the simulation at the ends. The first orb
            // follows the boss with a small sine bob, and the last orb stays at the anchor.
            // chainTime is wrapped so the sine argument stays bounded.
            orbchain[0].Position = Position + new Vector2(0.2f, 0.2f + (float)Math.Sin(chainTime) * 0.05f);
            orbchain[orbCount - 1].Position = anchor;
        }
    }
}
