/*
 * Runs child compositors for a camera and produces one Output texture. With UseBackbuffer, enabled
 * children draw in list order, chained through a shared backbuffer and the previous entry's
 * Output, and then each visible child's Output is blended onto this compositor's own render
 * target. Otherwise the children draw in order and the last visible one supplies Output.
 * Initialize must run before Draw, because it creates the render target and initializes the
 * children.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Escapement.Rendering
{
    /// <summary>
    /// A collection of compositors
    /// </summary>
    public class Composite:Compositor
    {
        // Members
        // Private Fields
        private RenderTarget2D renderTarget;
        private Texture2D backbuffer;

        // Public Fields
        public List<Compositor> Compositors {
            get;
            set;
        }

        // Inherited Methods
        public override void Initialize ()
        {
            renderTarget = Engine.CreateRenderTarget(BackBufferFormat.Full);
            // Create Rendertargets in compositors that need them & Init them.
            foreach(var compositor in Compositors){
                compositor.Initialize ();
            }
        }

        public override void Dispose ()
        {
            if (renderTarget != null) {
                renderTarget.Dispose ();
                renderTarget = null;
            }
            foreach(var compositor in Compositors){
                compositor.Dispose ();
            }
        }

        public override void Draw (Camera camera)
        {
            if (UseBackbuffer) {
                backbuffer = Backbuffer;
                for(int i=0; i < Compositors.Count; i++){
                    if (!Compositors[i].IsEnabled) continue;
                    Compositors [i].Backbuffer = backbuffer;
                    // The first child keeps whatever Input it already has; each later one reads
                    // the Output of the entry just before it in the list.
                    if(i>0)
                        Compositors [i].Input = Compositors [i - 1].Output;
                    Compositors [i].Draw (camera);

                    // With SetBackbuffer, later children get this child's Output as their
                    // backbuffer, e.g. if child 0 sets it, child 1 reads child 0's result.
                    if (Compositors [i].SetBackbuffer)
                        backbuffer = Compositors [i].Output;
                }

                // Now Combine
                Engine.Instance.GraphicsDevice.SetRenderTarget (renderTarget);
                Engine.Instance.GraphicsDevice.Clear (Color.Transparent);

                foreach (var compositor in Compositors) {
                    // IsEnabled only gates drawing: a visible but disabled child is still combined
                    // using the Output it already holds, and a child with no Output is skipped.
                    if (!compositor.IsVisible || compositor.Output == null) continue;
                    Engine.Instance.Screen.DrawFullscreenQuad (compositor.Output, compositor.DrawColor * compositor.Alpha, compositor.BlendState, SamplerState.LinearClamp, compositor.Effect);
                }

                Output = renderTarget;
            } else {
                Engine.Instance.GraphicsDevice.SetRenderTarget (renderTarget);
                Engine.Instance.GraphicsDevice.Clear (Color.Transparent);

                for(int i=0; i < Compositors.Count; i++){
                    if (Compositors [i].IsVisible) {
                        Compositors [i].Draw (camera);
                        // If no child is visible, Output keeps its previous value.
                        Output = Compositors [i].Output;
                    }
                }
            }
        }
    }
}
