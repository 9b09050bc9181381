/*
 * Draws a list of scene layers, looked up by name, in list order for one camera. When
 * UseBackbuffer is set, it draws them into its own render target, which is created on first use
 * and kept until Dispose, and hands that target out as Output. Otherwise the layers draw to
 * whatever target is already bound.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace IxteTia.Escapement.Rendering
{
    public class LayerCompositor : Compositor
    {
        #region Fields.

        private RenderTarget2D renderTarget = null;

        #endregion

        #region Properties.

        public List<string> LayerNames
        {
            get;
            set;
        }

        #endregion

        #region Implementation.

        public override void Initialize()
        {
        }

        public override void Dispose()
        {
            if (renderTarget != null)
            {
                renderTarget.Dispose();
                renderTarget = null;
            }
        }

        public override void Draw(Camera camera)
        {
            if (UseBackbuffer)
            {
                if (renderTarget == null)
                {
                    renderTarget = Engine.CreateRenderTarget(BackBufferFormat.Full);
                }

                Engine.Instance.GraphicsDevice.SetRenderTarget(renderTarget);
                Engine.Instance.GraphicsDevice.Clear(ClearColor);
            }

            // Each name is resolved again on every Draw, so later changes to the scene's layers
            // are picked up.
            foreach (string layerName in LayerNames)
            {
                Layer layer = camera.Scene.GetLayerByName(layerName);
                layer.Draw(camera);
            }

            if (UseBackbuffer)
            {
                Output = renderTarget;
            }
        }

        #endregion
    }
}
