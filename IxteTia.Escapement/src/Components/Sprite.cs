/*
 * A graphic drawn from a texture, optionally limited to a source rectangle and shifted by a
 * texture offset that is kept between 0 and 1 on each axis. Drawing passes the sprite itself to
 * the batcher. Because its clone can create a fresh sprite, the parameterless Clone works for
 * sprites.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement.Rendering;

namespace IxteTia.Escapement.Components
{
	public class Sprite : Graphic
	{
		#region Variables

		private Rectangle? sourceRectangle;
		private Vector2 textureOffset;

		#endregion
		#region Properties

		[ContentSerializer(Optional = true)]
		public Rectangle? SourceRectangle { get { return sourceRectangle; } set { sourceRectangle = value; } }
		[ContentSerializer(Optional = true)]
		public Vector2 TextureOffset
		{
			get { return textureOffset; }
			// Wraps each axis into the range 0 to 1 by adding or subtracting whole units: -0.25
			// becomes 0.75 and 2.5 becomes 0.5, while exactly 1.0 stays 1.0. The loops run once
			// per unit, so large values take many passes.
			set
			{
				textureOffset = value;
				while (textureOffset.X < 0)
				{
					textureOffset.X += 1.0f;
				}
				while (textureOffset.X > 1.0f)
				{
					textureOffset.X -= 1.0f;
				}
				while (textureOffset.Y < 0)
				{
					textureOffset.Y += 1.0f;
				}
				while (textureOffset.Y > 1.0f)
				{
					textureOffset.Y -= 1.0f;
				}
			}
		}

		#endregion

		#region Constructors

		public Sprite()
			: base(false, true)
		{
		}

		public Sprite(bool active, bool visible)
			: base(active, visible)
		{ 
		}

		public Sprite(Texture2D texture)
			: this(texture, Vector2.Zero, false, true)
		{ }

		public Sprite(Texture2D texture, Vector2 origin)
			: this(texture, origin, false, true)
		{ }

		public Sprite(Texture2D texture, Vector2 origin, bool active, bool visible)
			: base(active, visible)
		{
			// The texture's own Name becomes the asset name; a null texture throws here.
			this.TextureAssetName = texture.Name;
			this.Texture = texture;
			this.Origin = origin;
		}

		#endregion

		public override void Draw()
		{
			Batcher.Draw(this);
		}

		public override Component Clone(Component existingInstance)
		{
			// A null target or one that is not a Sprite is replaced by a new default sprite, whose
			// inactive and visible defaults are then overwritten by the copied settings.
			Sprite sprite = existingInstance as Sprite ?? new Sprite();
			base.Clone(sprite);
			sprite.SourceRectangle = this.SourceRectangle;
			// The field is assigned directly because the source value is already wrapped.
			sprite.textureOffset = this.textureOffset;

			return sprite;
		}
	}
}
