using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Rendering;
using Xunit;

namespace IxteTia.Tests.Engine
{
    public class BatcherTests
    {
        // Camera at (6.4, 0) m as in gameplay: world (x, y) m lands on pixel (100x, 100y + 360) of a 1280x720 target, y down;
        // a sprite's local space is texels from its Origin, scaled, placed at Position (m) relative to its Entity.
        [Fact]
        public void SpriteLandsWhereCameraSays()
        {
            using (var engine = new IxteTia.Escapement.Engine(1280, 720, "Batcher"))
            {
                engine.RunOneFrame();
                GraphicsDevice device = engine.GraphicsDevice;
                var texture = new Texture2D(device, 8, 8);
                var white = new Color[64];
                System.Array.Fill(white, Color.White);
                texture.SetData(white);
                var target = new RenderTarget2D(device, 1280, 720);

                var entity = new Entity(new Vector2(3f, -2f));
                var layer = new ComponentLayer("Sprites");
                layer.Add(entity.Add(new Sprite(texture, Vector2.Zero) { Position = new Vector2(0.2f, 0f), Scale = new Vector2(2f), Color = Color.Red }));
                var camera = new Camera { Position = new Vector2(6.4f, 0f), Compositor = new LayerCompositor { LayerNames = new List<string>() } };
                camera.Draw();

                device.SetRenderTarget(target);
                device.Clear(Color.Transparent);
                layer.Draw(camera);
                device.SetRenderTarget(null);

                var pixels = new Color[1280 * 720];
                target.GetData(pixels);
                Assert.Equal(Color.Red, pixels[161 * 1280 + 321]);      // top-left corner at (3.2, -2) m, 16 px square right and down
                Assert.Equal(Color.Red, pixels[174 * 1280 + 334]);
                Assert.Equal(Color.Transparent, pixels[158 * 1280 + 321]);
                Assert.Equal(Color.Transparent, pixels[161 * 1280 + 318]);
                Assert.Equal(Color.Transparent, pixels[178 * 1280 + 334]);
                Assert.Equal(Color.Transparent, pixels[561 * 1280 + 321]); // not mirrored in y
            }
        }
    }
}
