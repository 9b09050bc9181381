// World units are metres; the batch works in world pixels (metres * Global.PixelsPerMeter) with y pointing down, the space of
// Camera.ViewMatrix and of BasicBatchEffect's projection (viewport centred on the camera position). A graphic's local space is
// texels measured from its Origin, scaled, rotated, placed at Position (metres) and then carried by its Entity (Entity.Transform).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Particles;

namespace IxteTia.Escapement.Rendering
{
    /// <summary>
    /// Packs textured quads and triangles into shared vertex and index arrays. It issues one draw
    /// call for each run of the same texture, blend state and sampler state. Every Draw must come
    /// between Begin and End, because End flushes whatever is still queued. All the state is
    /// static, so every caller shares a single batch.
    /// </summary>
    public static class Batcher
    {
        #region Fields.

        private const int MaxVertices = 8192;
        /// <summary>
        /// A quad takes 4 vertices and 6 indices, so 8192 vertices pair with 12288 indices. Indices
        /// are shorts, and 8192 stays below the largest short.
        /// </summary>
        private const int MaxIndices = MaxVertices * 3 / 2;

        private static GraphicsDevice device;
        private static readonly VertexPositionColorTexture[] vertices = new VertexPositionColorTexture[MaxVertices];
        private static readonly short[] indices = new short[MaxIndices];
        private static int vertexCount, indexCount;

        private static Effect effect;
        private static Texture2D texture;
        private static BlendState blendState;
        private static SamplerState samplerState;

        // Current transform: world pixel = origin + x * axisX + y * axisY for a local point (x, y).
        private static Vector2 origin, axisX, axisY;
        private static Color color;

        /// <summary>
        /// These four scratch arrays hold the nine-slice edges and are reused so that a draw
        /// allocates nothing.
        /// </summary>
        private static readonly float[] xs = new float[4], ys = new float[4], us = new float[4], vs = new float[4];

        #endregion

        #region Properties.

        public static BasicBatchEffect BasicEffect { get; private set; }

        #endregion

        #region Frame.

        public static void Initialize(GraphicsDeviceManager graphics)
        {
            device = graphics.GraphicsDevice;
            BasicEffect = new BasicBatchEffect(device);
        }

        public static void Begin(Camera camera, Effect effect)
        {
            BasicEffect.View = camera.ViewMatrix;
            // A null effect falls back to BasicEffect. The camera view is written only to
            // BasicEffect, even when a different effect is passed.
            Batcher.effect = effect ?? BasicEffect;
            // Clearing the texture makes the first Prepare of the batch record the texture and
            // states, because the texture is then always seen as changed.
            texture = null;
        }

        public static void End()
        {
            Flush();
        }

        #endregion

        #region Drawing.

        public static void Draw(Sprite sprite)
        {
            Texture2D tex = sprite.Texture;
            // Without a source rectangle, the whole texture is drawn.
            Rectangle rect = sprite.SourceRectangle ?? tex.Bounds;
            Vector2 offset = sprite.TextureOffset;
            Prepare(tex, sprite.BlendState, sprite.SamplerState, 4, 6);
            SetTransform(sprite.Entity, sprite.Position, sprite.Rotation, sprite.Scale, sprite.FlipHorizontal, sprite.FlipVertical, sprite.Color);
            Quad(tex, rect, sprite.Origin, offset, 1f);
        }

        public static void Draw(TransitionSprite sprite)
        {
            Texture2D tex = sprite.Texture;
            float amount = sprite.Amount;
            // Room for both quads is reserved at once, so the two frames of a transition land in
            // the same batch.
            Prepare(tex, sprite.BlendState, sprite.SamplerState, 8, 12);
            SetTransform(sprite.Entity, sprite.Position, sprite.Rotation, sprite.Scale, sprite.FlipHorizontal, sprite.FlipVertical, sprite.Color);
            // The frames cross-fade. At an Amount of 0.25, the previous frame is drawn at 0.75
            // alpha and the current one at 0.25. At 1, only the current frame is drawn.
            if (amount < 1f)
            {
                Quad(tex, sprite.PreviousSourceRectangle, sprite.Origin, Vector2.Zero, 1f - amount);
            }
            Quad(tex, sprite.CurrentSourceRectangle, sprite.Origin, Vector2.Zero, amount);
        }

        /// <summary>
        /// Draws the whole texture inside the triangle (0, 0), (0, h), (w, h/2): a sprite pointing right, like the bullets.
        /// </summary>
        public static void Draw(TriSprite sprite)
        {
            Texture2D tex = sprite.Texture;
            Vector2 o = sprite.Origin;
            Prepare(tex, sprite.BlendState, sprite.SamplerState, 3, 3);
            SetTransform(sprite.Entity, sprite.Position, sprite.Rotation, sprite.Scale, sprite.FlipHorizontal, sprite.FlipVertical, sprite.Color);
            indices[indexCount++] = (short)vertexCount;
            indices[indexCount++] = (short)(vertexCount + 1);
            indices[indexCount++] = (short)(vertexCount + 2);
            Vertex(-o.X, -o.Y, 0f, 0f);
            Vertex(-o.X, tex.Height - o.Y, 0f, 1f);
            // The third vertex samples the middle of the texture's right edge at (1, 0.5), so the
            // texture is squeezed to a point there.
            Vertex(tex.Width - o.X, tex.Height * 0.5f - o.Y, 1f, 0.5f);
        }

        /// <summary>
        /// Nine-slice: Size and Origin are in pixels, SpriteBorderWidth in metres, TextureBorderWidth in texels. A side left out
        /// of Sides has no border: the middle of the texture reaches that edge.
        /// </summary>
        public static void Draw(BorderedSprite sprite)
        {
            Texture2D tex = sprite.Texture;
            Vector2 size = sprite.Size, o = sprite.Origin;
            // The border is converted from metres to pixels, and the texel border becomes a
            // fraction of the texture size for u and v.
            float border = sprite.SpriteBorderWidth * Global.PixelsPerMeter;
            float u = sprite.TextureBorderWidth / (float)tex.Width, v = sprite.TextureBorderWidth / (float)tex.Height;
            BorderedSpriteSides sides = sprite.Sides;

            // These are the four column edges of a 3×3 grid. With width 100, Origin 0 and a
            // 10-pixel border on both sides, xs is 0, 10, 90 and 100. With the left side left out,
            // xs is 0, 0, 90 and 100.
            xs[0] = -o.X; xs[3] = size.X - o.X;
            xs[1] = xs[0] + ((sides & BorderedSpriteSides.Left) != 0 ? border : 0f);
            xs[2] = xs[3] - ((sides & BorderedSpriteSides.Right) != 0 ? border : 0f);
            ys[0] = -o.Y; ys[3] = size.Y - o.Y;
            ys[1] = ys[0] + ((sides & BorderedSpriteSides.Top) != 0 ? border : 0f);
            ys[2] = ys[3] - ((sides & BorderedSpriteSides.Bottom) != 0 ? border : 0f);
            us[0] = 0f; us[1] = u; us[2] = 1f - u; us[3] = 1f;
            vs[0] = 0f; vs[1] = v; vs[2] = 1f - v; vs[3] = 1f;

            SetTransform(sprite.Entity, sprite.Position, sprite.Rotation, sprite.Scale, sprite.FlipHorizontal, sprite.FlipVertical, sprite.Color);
            for (int j = 0; j < 3; j++)
            {
                for (int i = 0; i < 3; i++)
                {
                    // Cells of zero or negative size are skipped. This covers the removed sides
                    // and the middle cell when the sprite is narrower than its two borders.
                    if (xs[i + 1] > xs[i] && ys[j + 1] > ys[j])
                    {
                        // Prepare runs for each cell so that a full buffer can flush between
                        // cells. The transform set above survives a flush, because Flush does not
                        // touch it.
                        Prepare(tex, sprite.BlendState, sprite.SamplerState, 4, 6);
                        Quad(xs[i], ys[j], xs[i + 1], ys[j + 1], us[i], vs[j], us[i + 1], vs[j + 1]);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the text's glyphs in font pixels: each line aligned on its own width, the block on its line count (Baseline: the
        /// first line's base on the position). BitmapFont carries no kerning pairs, so glyphs advance by XAdvance only.
        /// </summary>
        public static void Draw(Text text)
        {
            BitmapFont font = text.Font;
            BitmapCharacterSet set = font.CharacterSet;
            System.Text.StringBuilder str = text.StringBuilder;
            Texture2D tex = font.Texture;
            float tw = tex.Width, th = tex.Height;

            // The number of lines is counted first, so that vertical alignment can shift the whole
            // block.
            int lines = 1;
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '\n') lines++;
            }

            float y = 0f;
            switch (text.VerticalAlign)
            {
                // Middle centres the block. With 3 lines of LineHeight 20, drawing starts at y =
                // -30. Any alignment not listed keeps y at 0, so the first line's top sits on the
                // position.
                case VerticalAlign.Middle: y = -lines * set.LineHeight * 0.5f; break;
                case VerticalAlign.Bottom: y = -lines * set.LineHeight; break;
                case VerticalAlign.Baseline: y = -set.Base; break;
            }

            SetTransform(text.Entity, text.Position, text.Rotation, text.Scale, false, false, text.Color);
            float x = LineStart(text, 0);
            for (int i = 0; i < str.Length; i++)
            {
                if (str[i] == '\n')
                {
                    y += set.LineHeight;
                    x = LineStart(text, i + 1);
                    continue;
                }
                // A character missing from the font is skipped without moving x.
                if (!set.ContainsCharacter(str[i]))
                {
                    continue;
                }

                BitmapCharacter ch = set[str[i]];
                // Glyphs with no size, such as a space, emit no quad but still advance x.
                if (ch.Width > 0 && ch.Height > 0)
                {
                    float gx = x + ch.XOffset, gy = y + ch.YOffset;
                    Prepare(tex, text.BlendState, null, 4, 6);
                    Quad(gx, gy, gx + ch.Width, gy + ch.Height, ch.X / tw, ch.Y / th, (ch.X + ch.Width) / tw, (ch.Y + ch.Height) / th);
                }
                x += ch.XAdvance;
            }
        }

        /// <summary>
        /// Particles live in world metres (no entity); each is centred on its emitter's Origin, or the texture's centre.
        /// </summary>
        public static void Draw(Texture2D texture, List<Particle> particles, BlendState blendState)
        {
            Rectangle rect = texture.Bounds;
            for (int i = 0; i < particles.Count; i++)
            {
                Particle particle = particles[i];
                // Each particle is drawn on its own quad with no entity, so its Position is read
                // as world metres only.
                Vector2 o = particle.Emitter.Origin ?? new Vector2(texture.Width * 0.5f, texture.Height * 0.5f);
                Prepare(texture, blendState, null, 4, 6);
                SetTransform(null, particle.Position, particle.Rotation, particle.Scale, false, false, particle.Color);
                Quad(texture, rect, o, Vector2.Zero, 1f);
            }
        }

        #endregion

        #region Implementation.

        private static float LineStart(Text text, int start)
        {
            // Left alignment needs no measuring, because every line simply starts at x = 0.
            if (text.HorizontalAlign == HorizontalAlign.Left)
            {
                return 0f;
            }

            System.Text.StringBuilder str = text.StringBuilder;
            float width = 0f;
            for (int i = start; i < str.Length && str[i] != '\n'; i++)
            {
                if (text.Font.CharacterSet.ContainsCharacter(str[i]))
                    width += text.Font.CharacterSet[str[i]].XAdvance;
            }
            return text.HorizontalAlign == HorizontalAlign.Center ? -width * 0.5f : -width;
        }

        private static void SetTransform(Entity entity, Vector2 position, float rotation, Vector2 scale, bool flipHorizontal, bool flipVertical, Color tint)
        {
            float cos = (float)Math.Cos(rotation), sin = (float)Math.Sin(rotation);
            // A negative scale mirrors the axis, which is how the flip flags take effect.
            axisX = new Vector2(cos, sin) * (flipHorizontal ? -scale.X : scale.X);
            axisY = new Vector2(-sin, cos) * (flipVertical ? -scale.Y : scale.Y);
            origin = position * Global.PixelsPerMeter;
            color = tint;

            // The origin and the tips of both axes are carried through the entity, then the axes
            // are rebuilt as differences, so the entity's rotation and scale reach every vertex.
            // The colours multiply component by component: a tint alpha of 0.5 times an entity
            // alpha of 0.5 gives 0.25.
            if (entity != null)
            {
                Vector2 x = origin + axisX, y = origin + axisY;
                entity.Transform(ref origin);
                entity.Transform(ref x);
                entity.Transform(ref y);
                axisX = x - origin;
                axisY = y - origin;
                color = new Color(tint.ToVector4() * entity.Color.ToVector4());
            }
        }

        private static void Quad(Texture2D tex, Rectangle rect, Vector2 o, Vector2 offset, float alpha)
        {
            float tw = tex.Width, th = tex.Height;
            Color tint = color;
            // The alpha scales the tint only for this quad. It is restored afterwards so that the
            // next quad is not dimmed.
            color = tint * alpha;
            // The UV coordinates are texel edges divided by the texture size. A rect starting at
            // 32 in a texture 128 wide gives u = 0.25, and offset is added in those same
            // texture-coordinate units.
            Quad(-o.X, -o.Y, rect.Width - o.X, rect.Height - o.Y,
                rect.Left / tw + offset.X, rect.Top / th + offset.Y, rect.Right / tw + offset.X, rect.Bottom / th + offset.Y);
            color = tint;
        }

        private static void Quad(float x0, float y0, float x1, float y1, float u0, float v0, float u1, float v1)
        {
            // The four vertices are top-left, top-right, bottom-left and bottom-right. The two
            // triangles (0, 1, 2) and (1, 3, 2) share the diagonal from top-right to bottom-left.
            short n = (short)vertexCount;
            indices[indexCount++] = n;
            indices[indexCount++] = (short)(n + 1);
            indices[indexCount++] = (short)(n + 2);
            indices[indexCount++] = (short)(n + 1);
            indices[indexCount++] = (short)(n + 3);
            indices[indexCount++] = (short)(n + 2);
            Vertex(x0, y0, u0, v0);
            Vertex(x1, y0, u1, v0);
            Vertex(x0, y1, u0, v1);
            Vertex(x1, y1, u1, v1);
        }

        private static void Vertex(float x, float y, float u, float v)
        {
            // A local point becomes a world pixel through the transform currently set by
            // SetTransform.
            Vector2 p = origin + axisX * x + axisY * y;
            vertices[vertexCount++] = new VertexPositionColorTexture(new Vector3(p, 0f), color, new Vector2(u, v));
        }

        /// <summary>
        /// Makes room for the next primitive, flushing the batch when the texture or a state changes or the buffers are full.
        /// </summary>
        private static void Prepare(Texture2D tex, BlendState blend, SamplerState sampler, int vertexNeed, int indexNeed)
        {
            // Null states default to AlphaBlend and LinearClamp before the comparison, so a null
            // and an explicit default never break a batch apart.
            blend = blend ?? BlendState.AlphaBlend;
            sampler = sampler ?? SamplerState.LinearClamp;
            // Prepare must run before a primitive's indices and vertices are written. Flushing
            // when space runs short keeps vertexCount and indexCount inside the arrays.
            if (tex != texture || blend != blendState || sampler != samplerState
                || vertexCount + vertexNeed > MaxVertices || indexCount + indexNeed > MaxIndices)
            {
                Flush();
                texture = tex;
                blendState = blend;
                samplerState = sampler;
            }
        }

        private static void Flush()
        {
            // An empty batch returns early and leaves the device state untouched.
            if (indexCount == 0)
            {
                return;
            }

            // Apply first: an effect pass binds its own sampler textures (null here) to the slots it uses.
            effect.CurrentTechnique.Passes[0].Apply();
            device.Textures[0] = texture;
            device.SamplerStates[0] = samplerState;
            device.BlendState = blendState;
            device.DepthStencilState = DepthStencilState.None;
            device.RasterizerState = RasterizerState.CullNone;
            // Every three indices make one triangle, so the primitive count is indexCount / 3.
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, vertices, 0, vertexCount, indices, 0, indexCount / 3);

            // The counts are reset so that the next primitive starts the arrays from the
            // beginning, while the recorded texture and states remain for Prepare to compare
            // against.
            vertexCount = 0;
            indexCount = 0;
        }

        #endregion
    }
}
