using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Escapement.Rendering
{
    public class TransitionComposite : Compositor
    {
        EffectParameter AmountParameter;
        EffectParameter MatrixTransform;
        private RenderTarget2D renderTarget;

        private float amount;
        /// <summary>
        /// Clamped, so amount, sent as TransitionAmount, always lies in 0..1.
        /// </summary>
        public float Amount { get { return amount; } set { amount = MathHelper.Clamp(value, 0.0f, 1.0f); } }

        public Texture2D TransitionTexture { get; set; }

        #region Compositor Members

        public override void Initialize()
        {
            Effect = new Effect(Engine.Instance.GraphicsDevice, Resources.Transition);
            AmountParameter = Effect.Parameters["TransitionAmount"];
            MatrixTransform = Effect.Parameters["MatrixTransform"];

            var viewport = Engine.Instance.GraphicsDevice.Viewport;
            // After halving, a 1280×720 viewport gives a projection spanning ±640 by ±360. That is
            // a centred space matching Screen's ±half-size fullscreen quad. Top is -Height, so Y
            // grows downward.
            viewport.Width /= 2;
            viewport.Height /= 2;

            var projection = Matrix.CreateOrthographicOffCenter(-viewport.Width, viewport.Width, viewport.Height, -viewport.Height, 0, 1.0f);
            // Applied before the projection: a half-pixel shift of every vertex.
            var offset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);

            MatrixTransform.SetValue(offset * projection);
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

        /// <summary>
        /// Blends Backbuffer (texture slot 0) with TransitionTexture (slot 1) by Amount. Without
        /// UseBackbuffer it draws into the current target and leaves Output as it was.
        /// </summary>
        public override void Draw(Camera camera)
        {
            // With nothing to blend toward, no shader parameter is set.
            if (TransitionTexture == null)
            {
                // The final output is the backbuffer because we don't have a texture to transition to, use the backbuffer instead
                Output = null;
                return;
            }

            // Set the shader paramters
            AmountParameter.SetValue(amount);

            // If we're using the back buffer, set the render target now to avoid an unnecessary draw
            // call if we were to use the back buffer directly at the end of the function.
            if (UseBackbuffer)
            {
                if (renderTarget == null)
                {
                    this.renderTarget = Engine.CreateRenderTarget(BackBufferFormat.Full);
                }

                // Clearing to transparent gives the alpha-blended quad an empty target to draw
                // over.
                Engine.Instance.GraphicsDevice.SetRenderTarget(renderTarget);
                Engine.Instance.GraphicsDevice.Clear(Color.Transparent);
            }

            // Blit the textures
            Engine.Instance.Screen.DrawFullscreenQuad(Backbuffer, TransitionTexture, Effect);

            if (UseBackbuffer)
            {
                // The backbuffer is the final output.
                Output = renderTarget;
            }
        }

        #endregion
    }
}
