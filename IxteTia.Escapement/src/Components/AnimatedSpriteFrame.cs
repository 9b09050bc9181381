/*
 * One animation frame: its source rectangle, origin and flip flags. Content may omit the flips,
 * which then stay false.
 */
using Microsoft.Xna.Framework;

namespace IxteTia.Escapement.Components
{
    public struct AnimatedSpriteFrame
    {
        public Rectangle Coords;
        public Vector2 Origin;
        [Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
        public bool FlipHorizontal;
        [Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
        public bool FlipVertical;
    }
}
