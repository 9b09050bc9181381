/*
 * Adds drawing state to a component: a texture and its asset name, position, rotation, scale,
 * origin, tint, flips, and optional blend and sampler states. A nested content reader fills an
 * existing instance from compiled content. It reads the base component fields first, then the
 * graphic fields in a fixed order, and finally loads the texture by asset name. Clone copies the
 * same state onto a given Graphic after the base settings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Escapement.Components
{
	public abstract class Graphic : Component
	{
		#region Variables
		
		private string textureAssetName;
		private Texture2D texture;

		private Vector2 position;
		private float rotation;
		/// <summary>
		/// The defaults draw the texture unscaled and untinted.
		/// </summary>
		private Vector2 scale = Vector2.One;
		private Vector2 origin;
		private Color color = Color.White;

		private bool flipHorizontal;
		private bool flipVertical;

		private BlendState blendState;
		private SamplerState samplerState;

		#endregion
		#region Properties

		public string TextureAssetName { get { return textureAssetName; } set { textureAssetName = value; } }
		[ContentSerializerIgnore]
		public Texture2D Texture { get { return texture; } set { texture = value; } }

		[ContentSerializer(Optional = true)]
		public Vector2 Position { get { return position; } set { position = value; } }
		[ContentSerializerIgnore]
		public float X { get { return position.X; } set { position.X = value; } }
		[ContentSerializerIgnore]
		public float Y { get { return position.Y; } set { position.Y = value; } }

		[ContentSerializer(Optional = true)]
		public float Rotation { get { return rotation; } set { rotation = value; } }
		[ContentSerializer(Optional = true)]
		public Vector2 Scale { get { return scale; } set { scale = value; } }
		[ContentSerializerIgnore]
		public float ScaleX { get { return scale.X; } set { scale.X = value; } }
		[ContentSerializerIgnore]
		public float ScaleY { get { return scale.Y; } set { scale.Y = value; } }
		[ContentSerializer(Optional = true)]
		public Vector2 Origin { get { return origin; } set { origin = value; } }
		[ContentSerializer(Optional = true)]
		public Color Color { get { return color; } set { color = value; } }

		[ContentSerializer(Optional = true)]
		public bool FlipHorizontal { get { return flipHorizontal; } set { flipHorizontal = value; } }
		[ContentSerializer(Optional = true)]
		public bool FlipVertical { get { return flipVertical; } set { flipVertical = value; } }
		
		[ContentSerializerIgnore]
		public BlendState BlendState { get { return blendState; } set { blendState = value; } }
		[ContentSerializerIgnore]
		public SamplerState SamplerState { get { return samplerState; } set { samplerState = value; } }

		#endregion

		#region Constructors

		/// <summary>
		/// A default graphic is visible but not active, unlike the plain component default.
		/// </summary>
		public Graphic()
			: base(false, true)
		{
		}

		public Graphic(bool active, bool visible)
			: base(active, visible)
		{ 
		}

		#endregion

		#region Content Serialization

		public sealed class GraphicReader : ContentTypeReader<Graphic>
		{
			protected override Graphic Read(ContentReader input, Graphic existingInstance)
			{
				Graphic graphic = existingInstance;
				if (graphic == null)
				{
					// The reader never constructs a graphic itself; it needs an existing instance.
					throw new ArgumentNullException("existingInstance");
				}
				// Base component fields are read into the same object first. The reads below must
				// follow the order in which the content was written, or every later value is
				// misread.
				input.ReadRawObject<Component>(graphic);

				graphic.TextureAssetName = input.ReadString();
				graphic.Position = input.ReadVector2();
				graphic.Rotation = input.ReadSingle();
				graphic.Scale = input.ReadVector2();
				graphic.Origin = input.ReadVector2();
				graphic.Color = input.ReadColor();
				graphic.FlipHorizontal = input.ReadBoolean();
				graphic.FlipVertical = input.ReadBoolean();

				// A null or empty asset name leaves Texture unset instead of attempting a load.
				if (!string.IsNullOrEmpty(graphic.TextureAssetName))
				{
					graphic.Texture = input.ContentManager.Load<Texture2D>(graphic.TextureAssetName);
				}

				// BlendState and SamplerState are not read, so they keep whatever the instance
				// already held.
				return graphic;
			}
		}

		#endregion

		public override Component Clone(Component existingInstance)
		{
			// A null target or one that is not a Graphic is rejected with ArgumentNullException.
			Graphic graphic = existingInstance as Graphic;
			if (graphic == null)
			{
				throw new ArgumentNullException("existingInstance");
			}
			base.Clone(graphic);
			
			graphic.TextureAssetName = TextureAssetName;
			// The clone refers to the same texture, blend and sampler objects as this graphic.
			graphic.Texture = Texture;
			graphic.Position = position;
			graphic.Rotation = Rotation;
			graphic.Scale = Scale;
			graphic.Origin = Origin;
			graphic.Color = Color;
			graphic.FlipHorizontal = FlipHorizontal;
			graphic.FlipVertical = FlipVertical;
			graphic.BlendState = BlendState;
			graphic.SamplerState = SamplerState;
			return graphic;
		}
	}
}
