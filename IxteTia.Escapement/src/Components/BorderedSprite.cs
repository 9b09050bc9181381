using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement.Rendering;

namespace IxteTia.Escapement.Components
{
    /// <summary>
    /// Three- or nine-part sprite which allows for stretchable content.
    /// </summary>
    /// <remarks>
    /// <see cref="http://en.wikipedia.org/wiki/Nine-part_surface"/>
    /// </remarks>
    public class BorderedSprite : Graphic
    {
        /// <summary>
        /// Size of the robust image
        /// </summary>
        public Vector2 Size { get; set; }

        /// <summary>
        /// The width, in pixels, of the actual image to show
        /// </summary>
        public float SpriteBorderWidth { get; set; }

        /// <summary>
        /// The width, in pixels, on the texture that make up the border.
        /// </summary>
        public int TextureBorderWidth { get; set; }

        /// <summary>
        /// Determines which sides to use. Defaults to using all four sides
        /// </summary>
        public BorderedSpriteSides Sides { get; set; }

        /// <summary>
        /// Texture, TextureAssetName and Origin keep their Graphic defaults here; only the texture
        /// constructors assign them.
        /// </summary>
        public BorderedSprite()
            : base(false, true)
        {

        }

        /// <summary>
        /// Creates a new instance of a BorderedSprite object using the specified texture.
        /// </summary>
        /// <param name="texture">Texture to use for rendering</param>
        public BorderedSprite(Texture2D texture)
            : this(texture, Vector2.Zero)
        {

        }

        /// <summary>
        /// Creates a new instance of a Graphic object using the specified texture and origin.
        /// </summary>
        /// <param name="texture">Texture to use for rendering</param>
        /// <param name="origin">Origin of texture to use for rotation, scaling and translation</param>
        public BorderedSprite(Texture2D texture, Vector2 origin)
            : base(false, true)
        {
            // A null texture throws here, before any property is set. The asset name is read from
            // the texture so the two start out matching.
            this.TextureAssetName = texture.Name;
            this.Texture = texture;
            this.Origin = origin;
        }

        /// <summary>
        /// Enqueues the current Graphic instance to be drawn.
        /// </summary>
        public override void Draw()
        {
            // The sprite is handed to the batcher as a reference, so it is queued for drawing
            // rather than drawn during this call.
            IxteTia.Escapement.Rendering.Batcher.Draw(this);
        }
    }
}
