/*
 * Renders Input through the bright-pass effect, driven by Threshold, into a half-size render
 * target and exposes that target as Output. Initialize must run before Draw, and Dispose releases
 * both the target and the effect.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Escapement.Rendering {
    public class BrightPass : Compositor {
        public float Threshold = 0.25f;
        private RenderTarget2D renderTarget;

        private EffectParameter ThresholdParameter;

        public override void Initialize() {
            renderTarget = Engine.CreateRenderTarget(BackBufferFormat.Half);
            Effect = new Effect(Engine.Instance.GraphicsDevice, Resources.BrightPass);
            ThresholdParameter = Effect.Parameters["Threshold"];
        }

        public override void Dispose() {
            if (renderTarget != null) {
                renderTarget.Dispose();
                renderTarget = null;
            }
            if (Effect != null) {
                Effect.Dispose();
                Effect = null;
            }
        }

        public override void Draw(Camera camera) {
            // Threshold is pushed on every Draw, so changes to the public field apply to the next
            // frame.
            ThresholdParameter.SetValue(Threshold);

            // Draw to render target then set output texture.
            Engine.Instance.GraphicsDevice.SetRenderTarget(renderTarget);
            Engine.Instance.Screen.DrawFullscreenQuad(Input, Color.White, BlendState.Opaque, SamplerState.LinearClamp, Effect);
            Output = renderTarget;
        }
    }
}
