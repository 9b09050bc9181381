/*
 * A compositing stage that combines the Backbuffer and Input textures through a bloom effect,
 * draws into its own full-size render target and publishes that target as Output. Initialize must
 * run before Draw, because it creates the target and the effect and caches the effect parameters.
 * Dispose releases both and sets them to null, so a second call does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Escapement.Rendering
{
	public class Bloom : Compositor
	{
		public float PowFactor = 1.0f;
		public float BloomIntensity = 1.25f;
		public float BloomSaturation = 0.9f;
		public float BaseIntensity = 1.25f;
		public float BaseSaturation = 0.8f;

		private RenderTarget2D renderTarget;

		private EffectParameter PowFactorParameter;
		private EffectParameter BloomIntensityParameter;
		private EffectParameter BloomSaturationParameter;
		private EffectParameter BaseIntensityParameter;
		private EffectParameter BaseSaturationParameter;

		public override void Initialize()
		{
			renderTarget = Engine.CreateRenderTarget(BackBufferFormat.Full);

			Effect = new Effect(Engine.Instance.GraphicsDevice, Resources.BloomComposite);
			// Parameters are looked up by name once here and reused on every Draw.
			PowFactorParameter = Effect.Parameters["PowFactor"];
			BloomIntensityParameter = Effect.Parameters["BloomIntensity"];
			BloomSaturationParameter = Effect.Parameters["BloomSaturation"];
			BaseIntensityParameter = Effect.Parameters["BaseIntensity"];
			BaseSaturationParameter = Effect.Parameters["BaseSaturation"];
		}

		public override void Dispose()
		{
			if (renderTarget != null)
			{
				renderTarget.Dispose();
				renderTarget = null;
			}
			if (Effect != null)
			{
				Effect.Dispose();
				Effect = null;
			}
		}

		public override void Draw(Camera camera)
		{
			// Update uniforms.
			PowFactorParameter.SetValue(PowFactor);
			BloomIntensityParameter.SetValue(BloomIntensity);
			BloomSaturationParameter.SetValue(BloomSaturation);
			BaseIntensityParameter.SetValue(BaseIntensity);
			BaseSaturationParameter.SetValue(BaseSaturation);

			// Draw.
			Engine.Instance.GraphicsDevice.SetRenderTarget(renderTarget);
			// Backbuffer and Input are drawn together through the effect into the target set
			// above.
			Engine.Instance.Screen.DrawFullscreenQuad(Backbuffer, Input, Effect);

			// Later stages can read this stage's result through Output.
			Output = renderTarget;
		}
	}
}
