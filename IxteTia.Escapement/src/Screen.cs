/*
 * Sets up the window's back buffer preferences and composes each frame in two passes: first into
 * an offscreen render target, then onto the window. The constructor fills in device preferences
 * and builds two centered four-vertex triangle-strip quads, one at full size and one scaled by
 * BackbufferScale. Initialize must run once the graphics device is configured, because it creates
 * WhiteBox and Backbuffer, which EndFrame and DrawBackbuffer rely on. BeginFrame and EndFrame must
 * alternate. EndFrame draws every visible camera's compositor output into Backbuffer, then draws
 * Backbuffer onto the window over ClearColor.
 */
namespace IxteTia.Escapement
{
    using System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using IxteTia.Escapement.Rendering;

    /// <summary>
    /// Contains logic to manage the application window and game surface.
    /// </summary>
    /// <seealso cref="Engine"/>
    public class Screen
    {
        public Engine Engine { get; private set; }
        /// <summary>
        /// These read through Engine on every access, so the constructor assigns Engine before
        /// touching Graphics.
        /// </summary>
        public GraphicsDeviceManager Graphics { get { return this.Engine.Graphics; } }
        public GraphicsDevice GraphicsDevice { get { return this.Engine.GraphicsDevice; } }
        public RenderTarget2D Backbuffer { get; private set; }

        /// <summary>
        /// Both quads and Backbuffer are built from these sizes, and none of them is rebuilt when
        /// the fields change. Backbuffer is only recreated by Initialize, and the scaled quad only
        /// when BackbufferScale changes.
        /// </summary>
        public int ScreenWidth;
        public int ScreenHeight;

        public Color ClearColor = Color.Black;

        /// <summary>
        /// Guards the pairing of BeginFrame and EndFrame.
        /// </summary>
        private bool frameBegun;

        /// <summary>
        /// Holds a 2x2 white texture, null until Initialize runs; every Initialize call replaces it
        /// for all instances.
        /// </summary>
        public static Texture2D WhiteBox;

        /// <summary>
        /// The setter rebuilds backbufferVertices only when the value differs, then clamps it to
        /// [0.5, 1.5]. For example, assigning 2 stores 1.5, and at 800x600 with 0.94 the corners
        /// sit at ±376, ±282.
        /// </summary>
        public float BackbufferScale
        {
            get { return backbufferScale; }
            set
            {
                if (backbufferScale != value)
                {
                    backbufferScale = value;

                    if (backbufferScale < 0.5f)
                    {
                        backbufferScale = 0.5f;
                    }

                    if (backbufferScale > 1.5f)
                    {
                        backbufferScale = 1.5f;
                    }

                    // Corners go top-left, top-right, bottom-left, bottom-right, so the triangle
                    // strip covers the quad and the texture coordinates span the whole texture.
                    backbufferVertices = new VertexPositionColorTexture[]
                    {
                        new VertexPositionColorTexture(new Vector3(-ScreenWidth * backbufferScale * 0.5f, -ScreenHeight * backbufferScale * 0.5f, 0), Color.White, Vector2.Zero),
                        new VertexPositionColorTexture(new Vector3( ScreenWidth * backbufferScale * 0.5f, -ScreenHeight * backbufferScale * 0.5f, 0), Color.White, Vector2.UnitX),
                        new VertexPositionColorTexture(new Vector3(-ScreenWidth * backbufferScale * 0.5f, ScreenHeight * backbufferScale * 0.5f, 0), Color.White, Vector2.UnitY),
                        new VertexPositionColorTexture(new Vector3( ScreenWidth * backbufferScale * 0.5f, ScreenHeight * backbufferScale * 0.5f, 0), Color.White, Vector2.One)
                    };
                }
            }
        }
        /// <summary>
        /// Starts at -1 so the constructor's first assignment always counts as a change and builds
        /// backbufferVertices.
        /// </summary>
        private float backbufferScale = -1;

        private VertexPositionColorTexture[] backbufferVertices;
        private VertexPositionColorTexture[] fullscreenVertices;

        public Screen(Engine engine, int width, int height)
        {
            this.Engine = engine;
            this.ScreenWidth = width;
            this.ScreenHeight = height;

            Graphics.PreferredDepthStencilFormat = DepthFormat.None;
            Graphics.PreferMultiSampling = false;
            Graphics.PreferredBackBufferWidth = width;
            Graphics.PreferredBackBufferHeight = height;

            // This is the unscaled quad, so 800x600 gives corners at ±400, ±300; its colors are
            // overwritten on every draw.
            fullscreenVertices = new VertexPositionColorTexture[]
            {
                new VertexPositionColorTexture(new Vector3(-ScreenWidth * 0.5f, -ScreenHeight * 0.5f, 0), Color.White, Vector2.Zero),
                new VertexPositionColorTexture(new Vector3( ScreenWidth * 0.5f, -ScreenHeight * 0.5f, 0), Color.White, Vector2.UnitX),
                new VertexPositionColorTexture(new Vector3(-ScreenWidth * 0.5f, ScreenHeight * 0.5f, 0), Color.White, Vector2.UnitY),
                new VertexPositionColorTexture(new Vector3( ScreenWidth * 0.5f, ScreenHeight * 0.5f, 0), Color.White, Vector2.One)
            };

            // This must come after ScreenWidth and ScreenHeight are set, because the setter reads
            // them.
            BackbufferScale = 0.94f;
        }

        /// <summary>
        /// Performs necessary configuration after the graphics device has been reset.
        /// </summary>
        /// <remarks>
        /// The <see cref="GraphicsDevice"/> is not completely configured prior to the the
        /// <see cref="Game.Initialize"/> method being invoked. Engine code should call
        /// this method after the graphics device has been configured - specifically whenever
        /// <see cref="GraphicsDeviceManager.ApplyChanges"/> is called.
        /// </remarks>
        public void Initialize()
        {
            WhiteBox = new Texture2D(GraphicsDevice, 2, 2);
            WhiteBox.SetData(new Color[] { Color.White, Color.White, Color.White, Color.White });

            // Releases the previous render target, so calling this again after a device reset does
            // not leave the old one allocated.
            if (Backbuffer != null)
                Backbuffer.Dispose();
            Backbuffer = new RenderTarget2D(GraphicsDevice, ScreenWidth, ScreenHeight);
        }

        internal void BeginFrame()
        {
            if (frameBegun)
            {
                throw new InvalidOperationException("EndFrame must be called before BeginFrame can be called again.");
            }

            frameBegun = true;
        }

        internal void EndFrame()
        {
            if (!frameBegun)
            {
                throw new InvalidOperationException("BeginFrame must be called before EndFrame can be called.");
            }

            // The offscreen target is always cleared to black; ClearColor applies only to the
            // window.
            GraphicsDevice.SetRenderTarget(Backbuffer);
            GraphicsDevice.Clear(Color.Black);

            // Scenes are drawn in Engine.scenes order and cameras in list order, each
            // alpha-blended over the previous ones. The tint is DrawColor scaled by Alpha, so
            // white at 0.5 gives half-intensity components.
            foreach (var scene in Engine.scenes)
            {
                if (scene.SceneState != SceneState.Hidden)
                {
                    foreach (Camera camera in scene.Cameras)
                    {
                        if (camera.IsVisible)
                        {
                            DrawFullscreenQuad(camera.Compositor.Output, camera.Compositor.DrawColor * camera.Compositor.Alpha, BlendState.AlphaBlend, SamplerState.LinearClamp, camera.Compositor.Effect);
                        }
                    }
                }
            }

            // When BackbufferScale is below 1, ClearColor shows as a border around the scaled
            // backbuffer quad.
            GraphicsDevice.SetRenderTarget(null);
            GraphicsDevice.Clear(ClearColor);

            DrawBackbuffer(null);

            // If drawing throws, this reset is skipped, and the next BeginFrame call throws.
            frameBegun = false;
        }

        /// <summary>
        /// Null blend or sampler states fall back to AlphaBlend and LinearClamp. The color is
        /// written into the shared vertex array and tints the texture. With no effect,
        /// Batcher.BasicEffect is applied with an identity View.
        /// </summary>
        public void DrawFullscreenQuad(Texture2D texture, Color color, BlendState blendState, SamplerState samplerState, Effect effect)
        {
            GraphicsDevice.BlendState = blendState ?? BlendState.AlphaBlend;
            GraphicsDevice.SamplerStates[0] = samplerState ?? SamplerState.LinearClamp;
            GraphicsDevice.Textures[0] = texture;

            fullscreenVertices[0].Color = color;
            fullscreenVertices[1].Color = color;
            fullscreenVertices[2].Color = color;
            fullscreenVertices[3].Color = color;

            if (effect == null)
            {
                Batcher.BasicEffect.View = Matrix.Identity;
                Batcher.BasicEffect.CurrentTechnique.Passes[0].Apply();
            }
            else
            {
                effect.CurrentTechnique.Passes[0].Apply();
            }

            GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, fullscreenVertices, 0, 2);
        }

        /// <summary>
        /// Draws with untinted white vertices and binds two textures for an effect that combines
        /// them; effect is used without a null check.
        /// </summary>
        public void DrawFullscreenQuad(Texture2D texture1, Texture2D texture2, Effect effect)
        {
            fullscreenVertices[0].Color = Color.White;
            fullscreenVertices[1].Color = Color.White;
            fullscreenVertices[2].Color = Color.White;
            fullscreenVertices[3].Color = Color.White;

            // MonoGame's Apply resets Textures[1] of an effect that samples it (XNA's did not), so bind after it.
            effect.CurrentTechnique.Passes[0].Apply();

            // This state is set after Apply so that Apply does not undo the texture bindings.
            GraphicsDevice.BlendState = BlendState.AlphaBlend;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
            GraphicsDevice.SamplerStates[1] = SamplerState.LinearClamp;
            GraphicsDevice.Textures[0] = texture1;
            GraphicsDevice.Textures[1] = texture2;

            GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, fullscreenVertices, 0, 2);
        }

        /// <summary>
        /// Opaque blending makes the backbuffer replace the cleared pixels rather than mix with
        /// ClearColor.
        /// </summary>
        public void DrawBackbuffer(Effect effect)
        {
            GraphicsDevice.BlendState = BlendState.Opaque;
            GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
            GraphicsDevice.Textures[0] = Backbuffer;

            if (effect == null)
            {
                Batcher.BasicEffect.View = Matrix.Identity;
                Batcher.BasicEffect.CurrentTechnique.Passes[0].Apply();
            }
            else
            {
                effect.CurrentTechnique.Passes[0].Apply();
            }

            // This draws the scaled quad, so its on-screen size follows BackbufferScale while its
            // texture coordinates still cover the whole backbuffer.
            GraphicsDevice.DrawUserPrimitives(PrimitiveType.TriangleStrip, backbufferVertices, 0, 2);
        }
    }
}
