namespace IxteTia.Escapement.Components
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using IxteTia.Escapement.Rendering;

    /// <summary>
    /// Renders a texture to the screen.
    /// </summary>
    public class TriSprite : Graphic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TriSprite"/> class.
        /// </summary>
        public TriSprite()
            : base(false, true)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TriSprite"/> class.
        /// </summary>
        /// <param name="texture">Sprite texture.</param>
        public TriSprite(Texture2D texture)
            : base(false, true)
        {
            Texture = texture;
            // Origin sits at 0.3125 of the width and half the height, so a 64x32 texture gives
            // (20, 16). A null texture throws here when Width is read.
            Origin = new Vector2(texture.Width * (0.5f - 0.1875f), texture.Height * 0.5f);
        }

        /// <inheritdoc />
        public override void Draw()
        {
            Batcher.Draw(this);
        }
    }
}
