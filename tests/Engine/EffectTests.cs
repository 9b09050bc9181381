/*
 * Starts a 1280x720 engine for each test on the current thread, draws through each effect into a
 * render target or a compositor's Output, and reads single pixels back to compare colours. Texture
 * builds small inputs from texel lists and At reads one texel back, so each expected value is
 * traced from a few byte greys. The Graphics collection keeps these tests, and other classes that
 * start an engine, from running in parallel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using IxteTia.Escapement;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace IxteTia.Tests.Engine
{
    // The engine's effects (packed from GLSL by tools/mgfx.py) drawn through the code that uses them (the Batcher, the compositors,
    // the bullets), on a 1280x720 engine.
    [Collection("Graphics")]
    public class EffectTests
    {
        /// <summary>
        /// Writes the current thread's id into MonoGame's private _mainThreadId first, so GL calls
        /// from whichever xunit thread runs the test are accepted; the engine is created and run
        /// for one frame only after that. Internal so other test classes can start the same engine.
        /// </summary>
        internal static Escapement.Engine Start()
        {
            // MonoGame allows GL calls only on the thread that first touched it; xunit may run each test on another thread.
            typeof(Effect).Assembly.GetType("Microsoft.Xna.Framework.Threading")
                .GetField("_mainThreadId", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Environment.CurrentManagedThreadId);
            var engine = new Escapement.Engine(1280, 720, "Effects");
            engine.RunOneFrame();
            return engine;
        }

        /// <summary>
        /// Height is texels.Length / width, so the texel count must be a whole multiple of width;
        /// texels are row-major, and width 2 with two texels makes one row.
        /// </summary>
        static Texture2D Texture(int width, params Color[] texels)
        {
            var texture = new Texture2D(Escapement.Engine.Instance.GraphicsDevice, width, texels.Length / width);
            texture.SetData(texels);
            return texture;
        }

        /// <summary>
        /// Copies the whole texture on each call and indexes row-major: pixel (x, y) sits at y *
        /// Width + x.
        /// </summary>
        static Color At(Texture2D texture, int x, int y)
        {
            var pixels = new Color[texture.Width * texture.Height];
            texture.GetData(pixels);
            return pixels[y * texture.Width + x];
        }

        /// <summary>
        /// Byte greys used below: 51 = 0.2, 102 = 0.4, 128 ≈ 0.502, 153 = 0.6, 204 = 0.8, 230 ≈
        /// 0.902.
        /// </summary>
        static Color Grey(int v) => new Color(v, v, v);

        [Fact]
        public void BasicBatchEffectPlacesTheQuadWhereTheViewSays()
        {
            using (var engine = Start())
            {
                var target = new RenderTarget2D(engine.GraphicsDevice, 1280, 720);
                engine.GraphicsDevice.SetRenderTarget(target);
                engine.GraphicsDevice.Clear(Color.Transparent);
                // The view moves the full-screen quad 100 px right and 50 px down: (90, 40) stays
                // clear, while (110, 60) and the far corner show the white texel tinted red.
                var effect = new BasicBatchEffect(engine.GraphicsDevice) { View = Matrix.CreateTranslation(100, 50, 0) };
                engine.Screen.DrawFullscreenQuad(Texture(1, Color.White), Color.Red, BlendState.Opaque, null, effect);
                engine.GraphicsDevice.SetRenderTarget(null);
                Assert.Equal(Color.Transparent, At(target, 90, 40));
                Assert.Equal(Color.Red, At(target, 110, 60));
                Assert.Equal(Color.Red, At(target, 1279, 719));
            }
        }

        // Batcher with the camera at (6.4, 0) m as in gameplay: world (x, y) m lands on pixel (100x, 100y + 360) of a 1280x720 target,
        // y down; a sprite's local space is texels from its Origin, scaled, placed at Position (m) relative to its Entity.
        [Fact]
        public void SpriteLandsWhereCameraSays()
        {
            using (var engine = Start())
            {
                var target = new RenderTarget2D(engine.GraphicsDevice, 1280, 720);
                var entity = new Entity(new Vector2(3f, -2f));
                var layer = new ComponentLayer("Sprites");
                var texture = Texture(8, Enumerable.Repeat(Color.White, 64).ToArray());
                // Trace: entity (3, -2) plus sprite offset (0.2, 0) is (3.2, -2) m, pixel (320,
                // 160); 8 texels at scale 2 span 16 px, so x 320 to 335 and y 160 to 175 are red.
                layer.Add(entity.Add(new Sprite(texture, Vector2.Zero) { Position = new Vector2(0.2f, 0f), Scale = new Vector2(2f), Color = Color.Red }));
                var camera = new Camera { Position = new Vector2(6.4f, 0f), Compositor = new LayerCompositor { LayerNames = new List<string>() } };
                // The camera draws once, with an empty layer list, before the layer is drawn
                // through it.
                camera.Draw();

                engine.GraphicsDevice.SetRenderTarget(target);
                engine.GraphicsDevice.Clear(Color.Transparent);
                layer.Draw(camera);
                engine.GraphicsDevice.SetRenderTarget(null);

                Assert.Equal(Color.Red, At(target, 321, 161));      // top-left corner at (3.2, -2) m, 16 px square right and down
                Assert.Equal(Color.Red, At(target, 334, 174));
                Assert.Equal(Color.Transparent, At(target, 321, 158));
                Assert.Equal(Color.Transparent, At(target, 318, 161));
                Assert.Equal(Color.Transparent, At(target, 334, 178));
                Assert.Equal(Color.Transparent, At(target, 321, 561)); // not mirrored in y
            }
        }

        // Threshold 0.75: 0.6 goes black, 0.9 is rescaled to (0.9 - 0.75) / 0.25 = 0.6.
        [Fact]
        public void BrightPassKeepsOnlyWhatIsOverItsThreshold()
        {
            using (Start())
            {
                var pass = new BrightPass { Threshold = 0.75f };
                pass.Initialize();
                pass.Input = Texture(2, Grey(153), Grey(230));
                // The two texels stretch across the output; x 160 is read as the 0.6 texel and x
                // 480 as the 0.9 one, whose 0.6 result is about 153.
                pass.Draw(null);
                Assert.Equal(0, At(pass.Output, 160, 180).R);
                Assert.InRange(At(pass.Output, 480, 180).R, 150, 160);
            }
        }

        [Fact]
        public void GaussianBlurSpreadsAnEdgeButKeepsFlatAreas()
        {
            using (Start())
            {
                var blur = new GaussianBlur();
                blur.Initialize();
                // One row, black below x 320 and white from 320 on, stretched over the output.
                blur.Input = Texture(640, Enumerable.Range(0, 640).Select(i => i < 320 ? Color.Black : Color.White).ToArray());
                blur.Draw(null);
                // Far from the edge the blur leaves black at 0 and white at 252 or more; one texel
                // either side of 320 the two values move towards each other.
                Assert.Equal(0, At(blur.Output, 200, 180).R);
                Assert.InRange(At(blur.Output, 318, 180).R, 10, 128);
                Assert.InRange(At(blur.Output, 321, 180).R, 128, 245);
                Assert.InRange(At(blur.Output, 440, 180).R, 252, 255);
            }
        }

        // Grey 0.4 base and 0.2 bloom at intensity 1.25: 0.5 * (1 - 0.25) + 0.25 = 0.625.
        [Fact]
        public void BloomAddsTheBloomOverTheDimmedBase()
        {
            using (Start())
            {
                var bloom = new Bloom();
                bloom.Initialize();
                bloom.Backbuffer = Texture(1, Grey(102));
                bloom.Input = Texture(1, Grey(51));
                bloom.Draw(null);
                // 0.625 of 255 is about 159, with two either way allowed for rounding.
                Assert.InRange(At(bloom.Output, 640, 360).R, 157, 161);
            }
        }

        // The swipe texture is 0.2 on the left and 0.8 on the right: the overlay shows where the amount has passed it.
        [Theory]
        [InlineData(0f, false, false)]
        [InlineData(0.5f, true, false)]
        [InlineData(1f, true, true)]
        public void TransitionWipesTheOverlayIn(float amount, bool left, bool right)
        {
            using (Start())
            {
                // The red backbuffer is the overlay; the swipe texture's left texel is 0.2 and its
                // right 0.8, read at x 320 and 960.
                var transition = new TransitionComposite { UseBackbuffer = true, Amount = amount };
                transition.Initialize();
                transition.Backbuffer = Texture(1, Color.Red);
                transition.TransitionTexture = Texture(2, Grey(51), Grey(204));
                transition.Draw(null);
                Assert.Equal(left ? Color.Red : Color.Transparent, At(transition.Output, 320, 360));
                Assert.Equal(right ? Color.Red : Color.Transparent, At(transition.Output, 960, 360));
            }
        }

        // Screen over grey 0.5: 0.5 + 0.5 - 0.25 = 0.75.
        [Fact]
        public void ScreenBlendLightensWhatIsUnder()
        {
            using (var engine = Start())
            {
                var target = new RenderTarget2D(engine.GraphicsDevice, 1280, 720);
                engine.GraphicsDevice.SetRenderTarget(target);
                engine.GraphicsDevice.Clear(Grey(128));
                engine.Screen.DrawFullscreenQuad(Texture(1, Grey(128)), Color.White, BlendStates.Screen, null, null);
                engine.GraphicsDevice.SetRenderTarget(null);
                // Grey 128 is about 0.502, and 0.502 + 0.502 - 0.252 ≈ 0.752, about 192 in bytes.
                Assert.InRange(At(target, 640, 360).R, 190, 194);
            }
        }

        [Fact]
        public void CompositeHandsItsBackbufferToItsFirstCompositor()
        {
            using (Start())
            {
                var composite = new Composite { UseBackbuffer = true, Compositors = new List<Compositor> { new TransitionComposite() } };
                composite.Initialize();
                composite.Backbuffer = Texture(1, Color.Red);
                composite.Draw(null);
                // The very same Backbuffer reference must reach the first compositor.
                Assert.Same(composite.Backbuffer, composite.Compositors[0].Backbuffer);
            }
        }

        // Serves Textures\bullets as a white texel; the effect comes from the built Content/Effects/BulletEffect.xnb.
        class BulletContent : ContentManager
        {
            public BulletContent(Escapement.Engine engine) : base(engine.Services, "Content") { }

            /// <summary>
            /// Only the Textures\bullets name is answered here, with a new white texel on each
            /// call; every other asset loads from the Content folder.
            /// </summary>
            public override T Load<T>(string assetName) =>
                assetName == @"Textures\bullets" ? (T)(object)Texture(1, Color.White) : base.Load<T>(assetName);
        }

        // A dead bullet fired from (1, 0.5) m points down (pi/2) from pixel (740, 410): its triangle reaches 20 px up, 44 down.
        [Fact]
        public void BulletIsDrawnAtItsPosition()
        {
            using (var engine = Start())
            {
                BulletManager.Initialize(engine.GraphicsDevice, new BulletContent(engine));
                // BulletManager is static, so Clear empties anything earlier tests left in the
                // pool before firing.
                BulletManager.Clear();
                // Trace: screen centre (640, 360) plus 100 px per m gives (740, 410); 30 px down
                // (440) lies inside the triangle, while 25 px up (385), 50 px down (460) and 40 px
                // left (700) lie outside.
                BulletManager.Fire(BulletManager.DeadBullet, new Bullet { BulletPosition = new Vector2(1f, 0.5f), BulletPositionOld = new Vector2(1f, 0.5f) });
                var target = new RenderTarget2D(engine.GraphicsDevice, 1280, 720);
                engine.GraphicsDevice.SetRenderTarget(target);
                engine.GraphicsDevice.Clear(Color.Transparent);
                BulletManager.Draw(new Camera());
                engine.GraphicsDevice.SetRenderTarget(null);
                Assert.Equal(BulletManager.DeadBullet.Color, At(target, 740, 410));
                Assert.Equal(BulletManager.DeadBullet.Color, At(target, 740, 440));
                Assert.Equal(Color.Transparent, At(target, 740, 385));
                Assert.Equal(Color.Transparent, At(target, 740, 460));
                Assert.Equal(Color.Transparent, At(target, 700, 410));

                // Every bullet of the pool in flight, drawn from where the last frame ended.
                BulletManager.Clear();
                // Fills the pool to MaxBulletCount; the single assert shows a full pool still
                // draws its bullets at the shared spot.
                for (int i = 0; i < BulletManager.MaxBulletCount; i++)
                    BulletManager.Fire(BulletManager.DeadBullet, new Bullet { BulletPosition = new Vector2(1f, 0.5f), BulletPositionOld = new Vector2(1f, 0.5f) });
                engine.GraphicsDevice.SetRenderTarget(target);
                BulletManager.Draw(new Camera());
                engine.GraphicsDevice.SetRenderTarget(null);
                Assert.Equal(BulletManager.DeadBullet.Color, At(target, 740, 410));
            }
        }
    }
}
