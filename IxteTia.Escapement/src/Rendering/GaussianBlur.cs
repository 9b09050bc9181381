/*
 * Compositor that blurs its Input with a separable Gaussian in two full-screen passes. Initialize
 * precomputes eleven offsets and weights for each direction, loads the blur effect and creates two
 * render targets. Draw uploads the horizontal set and renders Input into one target. It then
 * uploads the vertical set and renders that target into the other, which becomes Output.
 * Initialize must run before Draw, and Dispose releases the targets and the effect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Escapement.Rendering
{
    public class GaussianBlur : Compositor
    {
        RenderTarget2D blurVerticalTarget;
        RenderTarget2D blurHorizontalTarget;

        /// <summary>
        /// The samples are one center tap plus five mirrored pairs.
        /// </summary>
        const int SampleCount = 11;
        Vector4[] sampleOffsetsHoriz;
        Vector4[] sampleOffsetsVert;
        float[] sampleWeightsHoriz;
        float[] sampleWeightsVert;
        EffectParameter SampleOffsetsParameter;
        EffectParameter SampleWeightsParameter;

        public override void Initialize()
        {
            sampleOffsetsHoriz = new Vector4[SampleCount];
            sampleOffsetsVert = new Vector4[SampleCount];
            sampleWeightsHoriz = new float[SampleCount];
            sampleWeightsVert = new float[SampleCount];
            Viewport viewport = Engine.Instance.GraphicsDevice.Viewport;

            // Calculate sample offsets at half resolution
            var dx = 1f / (viewport.Width / 2);
            // Width / 2 is integer division, so a 1280-wide viewport gives dx = 1/640.
            var dy = 1f / (viewport.Height / 2);

            SetBlurEffectParameters(dx, 0, ref sampleOffsetsHoriz, ref sampleWeightsHoriz);
            SetBlurEffectParameters(0, dy, ref sampleOffsetsVert, ref sampleWeightsVert); 

            Effect = new Effect(Engine.Instance.GraphicsDevice, Resources.GaussianBlur);
            SampleOffsetsParameter = Effect.Parameters["SampleOffsets"];
            SampleWeightsParameter = Effect.Parameters["SampleWeights"];

            blurVerticalTarget = Engine.CreateRenderTarget(BackBufferFormat.Half);
            blurHorizontalTarget = Engine.CreateRenderTarget(BackBufferFormat.Half);
        }

        public override void Dispose()
        {
            // Each field is nulled after disposal, so a second Dispose finds nothing to release.
            if (blurVerticalTarget != null)
            {
                blurVerticalTarget.Dispose();
                blurVerticalTarget = null;
            }
            if (blurHorizontalTarget != null)
            {
                blurHorizontalTarget.Dispose();
                blurHorizontalTarget = null;
            }
            if (Effect != null)
            {
                Effect.Dispose();
                Effect = null;
            }
        }

        private void SetBlurEffectParameters(float dx, float dy,
            ref Vector4[] offsets, ref float[] weights)
        {
            // Slot 0 is the center tap with zero offset, and slots 2i+1 and 2i+2 hold the mirrored
            // pair for step i.
            weights[0] = ComputeGaussian(0);

            offsets[0].X = offsets[0].Y = offsets[0].Z = offsets[0].W = 0;

            float totalWeight = weights[0];

            for (int i = 0; i < 5; i++)
            {
                float weight = ComputeGaussian(i + 1);

                weights[i * 2 + 1] = weight;
                weights[i * 2 + 2] = weight;

                totalWeight += weight * 2;

                // Pair offsets, in units of dx or dy, run 1.5, 3.5, 5.5, 7.5 and 9.5.
                float sampleOffset = i * 2 + 1.5f;

                Vector4 delta = new Vector4(dx, dy, 1, 1) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps
                offsets[i * 2 + 1] = delta;
                offsets[i * 2 + 2] = -delta;
            }
            for (int i = 0; i < SampleCount; i++)
                weights[i] /= totalWeight;
        }

        private float ComputeGaussian(float n)
        {
            float sigma = 1.5f;
            // Gaussian curve with sigma 1.5, evaluated at distance n. Only the relative sizes of
            // the results matter after normalization.
            return (float)(1.0 / Math.Sqrt(2.0 * Math.PI * sigma) * Math.Exp(-(n * n) / (2 * sigma * sigma)));
        }

        public override void Draw(Camera camera)
        {
            // Horizontal pass
            SampleOffsetsParameter.SetValue(sampleOffsetsHoriz);
            SampleWeightsParameter.SetValue(sampleWeightsHoriz);
            Engine.Instance.GraphicsDevice.SetRenderTarget(blurHorizontalTarget);
            // Opaque blending overwrites the target instead of mixing with its previous contents.
            Engine.Instance.Screen.DrawFullscreenQuad(Input, Color.White, BlendState.Opaque, SamplerState.LinearClamp, Effect);

            // Vertical pass
            SampleOffsetsParameter.SetValue(sampleOffsetsVert);
            SampleWeightsParameter.SetValue(sampleWeightsVert);
            Engine.Instance.GraphicsDevice.SetRenderTarget(blurVerticalTarget);
            // This pass reads the horizontal result, so the two passes must run in this order.
            // Both passes share one effect, so its parameters are re-uploaded before each draw.
            Engine.Instance.Screen.DrawFullscreenQuad(blurHorizontalTarget, Color.White, BlendState.Opaque, SamplerState.LinearClamp, Effect);

            Output = blurVerticalTarget;
        }
    }
}
