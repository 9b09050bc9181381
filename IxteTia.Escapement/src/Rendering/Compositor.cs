/*
 * Base for a post-processing stage that takes an Input texture, can also use a Backbuffer, and
 * exposes its result as Output, which only subclasses assign. A new stage is visible and enabled,
 * clears to transparent, and draws in opaque white with alpha blending and no effect. Subclasses
 * create their resources in Initialize and release them in Dispose.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Escapement.Rendering
{
	public abstract class Compositor
	{
		public Color ClearColor { get; set; }
		public Color DrawColor { get; set; }
		public float Alpha { get; set; }
		public BlendState BlendState { get; set; }
		public Effect Effect { get; set; }
		public bool IsVisible { get; set; }
		public bool IsEnabled { get; set; }
		public bool UseBackbuffer { get; set; }
		public Texture2D Backbuffer { get; set; }
		public bool SetBackbuffer { get; set; }
		public Texture2D Input { get; set; }
		public Texture2D Output { get; protected set; }

		public Compositor()
		{
			IsVisible = true;
			IsEnabled = true;
			ClearColor = Color.Transparent;
			DrawColor = Color.White;
			Alpha = 1.0f;
			BlendState = BlendState.AlphaBlend;
			Effect = null;
		}

		public abstract void Initialize();

		public abstract void Dispose();

		public abstract void Draw(Camera camera);
	}
}
