/*
 * Enemy with a 0.25 collision radius. Its cloned animated sprite is attached at construction. Once
 * the enemy is added to a scene, the sprite starts Idle through PlayRandomStart and joins the main
 * layer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class TechnoCorgi : Enemy
    {
        private AnimatedSprite sprite;

        public TechnoCorgi()
        {
            Radius = 0.25f;

            Add(sprite = AeternumGame.GlobalContent.Load<AnimatedSprite>("Sprites\\TechnoCorgi").Clone(null) as AnimatedSprite);
        }

        public override void Added()
        {
            base.Added();

            sprite.PlayRandomStart("Idle");

            Scene.MainLayer.Add(sprite);
        }
    }
}
