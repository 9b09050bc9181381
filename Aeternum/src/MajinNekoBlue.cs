/*
 * Small enemy whose sprite fades in during spawning, becomes fully opaque once spawned and plays a
 * despawn animation on death.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class MajinNekoBlue : Enemy
    {
        AnimatedSprite sprite;

        public MajinNekoBlue()
        {
            Radius = 0.2f;
            // The sprite is a clone of the one loaded from shared content, so the color and
            // animation changes below act on this enemy's own copy.
            sprite = AeternumGame.GlobalContent.Load<AnimatedSprite>("Sprites\\MajinNekoBlue").Clone(null) as AnimatedSprite;
        }

        public override void Added()
        {
            base.Added();

            Add(sprite);
            sprite.Color = Color.Transparent;
            sprite.Play("Spawn");
            Scene.MainLayer.Add(sprite);
        }

        public override void OnDeath()
        {
            base.OnDeath();
            sprite.Play("Despawn");
        }

        public override void OnSpawning()
        {
            base.OnSpawning();
            // SineIn keeps the sprite faint early in the spawn and brightens it toward the end.
            sprite.Color = Color.White * Easing.Transform(Ease.SineIn, SpawnAmount);
        }

        public override void OnSpawned()
        {
            base.OnSpawned();
            sprite.Color = Color.White;
        }
    }
}
