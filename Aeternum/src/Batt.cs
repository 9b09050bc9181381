/*
 * Boss whose sprite fades and twirls in while spawning and can be told to do a timed spin. The
 * constructor loads the sprite, and Added attaches it to the entity and to the scene's main layer.
 * OnSpawning drives color, rotation and scale from SpawnAmount. Update plays out a spin started by
 * Spin, counting spinTime down to zero and then snapping back to a scale of 2 with no rotation.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class Batt : Boss
    {
        /// <summary>
        /// Length of one spin in seconds; Update maps the remaining spinTime onto a 0..1 progress
        /// against it.
        /// </summary>
        private const float spinDuration = 2;

        private AnimatedSprite sprite;
        private float spinTime;

        public AnimatedSprite Sprite
        {
            get { return sprite; }
        }

        public Batt(ContentManager content)
        {
            Radius = 0.5f;
            SpawnDuration = 2f;
            sprite = content.Load<AnimatedSprite>("Sprites\\Batt");
        }

        public override void Added()
        {
            base.Added();
            // Starts fully transparent; OnSpawning raises the alpha with SpawnAmount.
            Color = Color.Transparent;
            sprite.Play("Spawn");
            Add(sprite);
            Scene.MainLayer.Add(sprite);
        }

        public override void OnSpawning()
        {
            Color = Color.White * SpawnAmount;
            Rotation = Easing.Transform(Ease.CubeInOut, SpawnAmount) * MathHelper.TwoPi;
            ScaleX = MathHelper.Lerp(0.8f, 2, Easing.Step(Easing.Transform(Ease.CubeInOut, SpawnAmount), 0, 2, 0.7f));
            ScaleY = MathHelper.Lerp(6, 2, Easing.Step(Easing.Transform(Ease.CubeInOut, SpawnAmount), 1, 2, 0.7f));
        }

        public override void Update()
        {
            base.Update();

            if (spinTime > 0)
            {
                spinTime -= Scene.Elapsed;
                if (spinTime < 0)
                {
                    // Overshooting past zero ends the spin: the timer is clamped so the outer
                    // check stays false, and scale and rotation return to their resting values.
                    spinTime = 0;
                    Scale = new Vector2(2, 2);
                    Rotation = 0;
                }
                else
                {
                    // Progress runs from 0 when Spin is called to 1 at the end; with 0.5 seconds
                    // left, amt is 1 - 0.5 / 2 = 0.75.
                    float amt = 1f - (spinTime / spinDuration);

                    ScaleX = MathHelper.Lerp(1, 2, Easing.Step(Easing.Transform(Ease.CubeInOut, amt), 0, 2, 0.7f));
                    ScaleY = MathHelper.Lerp(4, 2, Easing.Step(Easing.Transform(Ease.CubeInOut, amt), 1, 2, 0.7f));

                    // Eased over the spin this reaches -4π, two full turns in the opposite
                    // direction to the single positive turn made while spawning.
                    Rotation = Easing.Transform(Ease.CubeInOut, amt) * -MathHelper.Pi * 4;
                }
            }
        }

        public void Spin()
        {
            // Calling again mid-spin restarts it from the beginning.
            spinTime = spinDuration;
        }
    }
}
