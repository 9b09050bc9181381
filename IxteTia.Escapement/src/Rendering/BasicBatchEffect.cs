using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Escapement.Rendering
{
    public class BasicBatchEffect : Effect
    {
        Matrix view = Matrix.Identity;
        public Matrix View { get { return view; } set { view = value; dirty = true; } }
        
        Matrix projection = Matrix.Identity;

        /// <summary>
        /// Lazily computes derived parameter values immediately before applying the effect.
        /// </summary>
        protected override void OnApply()
        {
            if (dirty)
            {
                var viewport = base.GraphicsDevice.Viewport;
                // Halving centres the projection on the origin. For example, an 800x600 viewport
                // spans x from -400 to 400, and y from -300 at the top to 300 at the bottom.
                // Integer division truncates odd sizes, so 801 becomes 400.
                viewport.Width /= 2;
                viewport.Height /= 2;

                var proj = Matrix.CreateOrthographicOffCenter(
                    -viewport.Width,
                    viewport.Width,
                    viewport.Height,
                    -viewport.Height,
                    0,
                    1.0f
                );

                // With XNA's row-vector order, the half-pixel shift is applied first, then view,
                // then projection.
                var offset = Matrix.CreateTranslation(-0.5f, -0.5f, 0);
                matrixTransformParameter.SetValue(offset * view * proj);
            }
        }

        EffectParameter matrixTransformParameter;
        bool dirty = true;

        public BasicBatchEffect(GraphicsDevice device)
            : base(device, Resources.BasicBatchEffect)
        {
            // Both constructors run this so the cached parameter comes from this instance's own
            // Parameters.
            CacheEffectParameters();
        }

        /// <summary>
        /// Creates a new BasicBatchEffect by cloning parameter settings from an existing instance.
        /// </summary>
        public BasicBatchEffect(BasicBatchEffect cloneSource)
            : base(cloneSource)
        {
            CacheEffectParameters();
        }

        /// <summary>
        /// Creates a clone of the current BasicBatchEffect instance.
        /// </summary>
        public override Effect Clone()
        {
            return new BasicBatchEffect(this);
        }

        /// <summary>
        /// Look up shortcuts for parameters that change every frame.
        /// </summary>
        void CacheEffectParameters()
        {
            matrixTransformParameter = Parameters["MatrixTransform"];
        }
    }
}
