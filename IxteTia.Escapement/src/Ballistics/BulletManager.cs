/*
 * Pools up to 1500 bullets, moves them each frame with per-edge handling, draws them as one batch
 * of textured triangles, and offers firing and clearing. A static facade wraps a single instance
 * that Initialize creates. Update walks the active bullets backwards and applies each edge's
 * collision mode: pass through, bounce, spawn a collision bullet, or expire past an outer margin.
 * It then advances the survivors and returns disabled bullets to the pool. Draw writes each bullet
 * into a ring of vertex slots and uploads only this frame's range. Fire takes bullets from the
 * pool, and the Clear overloads empty the list or kill bullets by owner and area.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using IxteTia.Escapement.Rendering;
using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics
{
    /// <summary>
    /// Update, Draw and Clear throw InvalidOperationException before Initialize. Fire and
    /// FireWithRangeCheck dereference instance without that check, so Initialize must have run
    /// first.
    /// </summary>
    public sealed class BulletManager
    {
        /// <summary>
        /// Set only by Initialize; calling Initialize again replaces it with a fresh manager, pools
        /// and GPU buffers.
        /// </summary>
        private static BulletManager instance = null;

        /// <summary>
        /// Index 27 picks atlas column 27 % 4 = 3 and row 27 / 4 = 6 in DrawInternal.
        /// </summary>
        public static readonly BulletDefinition DeadBullet = new BulletDefinition
        {
            Owner = Owner.Displaced, // killed bullets: harmless, cleared at the end of a boss phase (Session.EndBossPhase)
            Color = new Color(0.75f, 0.5f, 0.5f),
            Speed = new BulletValue(BulletValueType.Absolute, 2.0f),
            Direction = new BulletValue(BulletValueType.Absolute, MathHelper.PiOver2),
            Index = 27,
            Actions = null
        };

        /// <summary>
        /// Invoked by FireWithRangeCheck with the source bullet and not null-checked, so it must be
        /// assigned before that call.
        /// </summary>
        public static TargetPositionDelegate TargetPosition;

        /// <summary>
        /// Runs for every listed bullet at the start of each update step, before the disabled
        /// check, so a handler that disables a bullet gets it pooled in the same pass.
        /// </summary>
        public static BulletCallback OnBulletUpdate;
        /// <summary>
        /// Raised by the two filtered Clear overloads just before Kill; the parameterless Clear
        /// does not raise it.
        /// </summary>
        public static BulletDestroyCallback OnBulletDestroy;

        #region Fields

        /// <summary>
        /// Caps both the pool and the ring of vertex slots. At three vertices each, 1500 bullets
        /// need 4500 vertices, whose indices fit the 16-bit index buffer.
        /// </summary>
        public const int MaxBulletCount = 1500;

        /// <summary>
        /// Playfield edges. Bounce and trigger modes react once a bullet comes within its Radius of
        /// an edge, e.g. a bullet of radius 0.1 triggers at the top when Y &lt; -3.5.
        /// </summary>
        private const float ScreenTop = -3.6f;
        private const float ScreenBottom = 3.6f;
        private const float ScreenLeft = 0;
        private const float ScreenRight = 12.8f;

        /// <summary>
        /// Outer margin 0.5 beyond the playfield; in the default and exhausted-bounce cases a
        /// bullet is deactivated only after crossing these.
        /// </summary>
        private const float ExpireTop = -4.1f;
        private const float ExpireBottom = 4.1f;
        private const float ExpireLeft = -0.5f;
        private const float ExpireRight = 13.3f;

        /// <summary>
        /// Size of one atlas cell in texture coordinates, 4 columns by 8 rows, matching Index % 4
        /// and Index / 4 in DrawInternal.
        /// </summary>
        private const float uX = 1 / 4f;
        private const float uY = 1 / 8f;

        private GraphicsDevice graphics;

        /// <summary>
        /// CPU copy of the whole vertex buffer, three vertices per bullet slot. Corner is fixed at
        /// construction; position, rotation, color and texture coordinates are rewritten each
        /// frame.
        /// </summary>
        private BulletVertex[] vertices;
        private DynamicVertexBuffer vertexBuffer;

        private ushort[] indices;
        private IndexBuffer indexBuffer;
        /// <summary>
        /// Ring positions in bullet slots. startBulletIndex is where this frame's vertices begin
        /// (last frame's end); currentBulletIndex advances as bullets are written and wraps at
        /// MaxBulletCount.
        /// </summary>
        private int startBulletIndex;
        private int currentBulletIndex;

        /// <summary>
        /// Each Bullet is in exactly one of these: pool holds idle ones, bullets holds active ones
        /// in firing order.
        /// </summary>
        private readonly Queue<Bullet> pool;
        private readonly List<Bullet> bullets;

        private Texture2D bulletTexture;
        private Effect bulletEffect;
        private EffectParameter bulletEffectView;

        #endregion

        #region Initialization

        private BulletManager(GraphicsDevice graphics, ContentManager content)
        {
            this.graphics = graphics;

            this.bulletTexture = content.Load<Texture2D>(@"Textures\bullets");
            
            this.bulletEffect = content.Load<Effect>(@"Effects\BulletEffect");
            this.bulletEffectView = this.bulletEffect.Parameters["View"];

            // Maps a 1280 by 720 space centred on the origin, with Y flipped so positive Y points
            // down, after a half-unit shift; 12.8 by 7.2 world units times the 100 used in
            // DrawInternal give the same 1280 by 720.
            Matrix vp = Matrix.CreateTranslation(-0.5f, -0.5f, 0) * Matrix.CreateOrthographicOffCenter(-640, 640, 360, -360, 0, 1);

            // Identity only until the first Draw, which sets the camera's view matrix every frame.
            this.bulletEffect.Parameters["View"].SetValue(Matrix.Identity);
            this.bulletEffect.Parameters["Projection"].SetValue(vp);
            // Y is negated like the flipped projection and X is divided by the aspect ratio, e.g.
            // 0.5 / (16/9) = 0.28125 for a 1280 by 720 viewport.
            this.bulletEffect.Parameters["ViewportScale"]
                .SetValue(new Vector2(0.5f / graphics.Viewport.AspectRatio, -0.5f));

            this.pool = new Queue<Bullet>(BulletManager.MaxBulletCount);
            this.bullets = new List<Bullet>(BulletManager.MaxBulletCount);

            // 4500 = MaxBulletCount * 3, one triangle per bullet.
            this.vertices = new BulletVertex[4500];
            this.vertexBuffer = new DynamicVertexBuffer(graphics, BulletVertex.VertexDeclaration, 4500, BufferUsage.WriteOnly);

            this.indices = new ushort[4500];
            this.indexBuffer = new IndexBuffer(graphics, IndexElementSize.SixteenBits, 4500, BufferUsage.WriteOnly);

            // Each slot's triangle has fixed corners: two base corners at x = -80, y = ±128 and an
            // apex at (176, 0), so unrotated it points along +X. Indices are sequential, so slot i
            // uses vertices 3i to 3i+2.
            for (int i = 0; i < BulletManager.MaxBulletCount; i++)
            {
                this.pool.Enqueue(new Bullet());

                this.vertices[i * 3] = new BulletVertex
                {
                    Corner = new Short2(-80, 128)
                };

                this.vertices[i * 3 + 1] = new BulletVertex
                {
                    Corner = new Short2(-80, -128)
                };

                this.vertices[i * 3 + 2] = new BulletVertex
                {
                    Corner = new Short2(176, 0)
                };

                this.indices[i * 3 + 0] = (ushort)(i * 3);
                this.indices[i * 3 + 1] = (ushort)(i * 3 + 1);
                this.indices[i * 3 + 2] = (ushort)(i * 3 + 2);
            }

            // Indices never change, so they are uploaded once here; vertices are uploaded per
            // frame in DrawInternal.
            this.indexBuffer.SetData(this.indices);
        }

        public static void Initialize(GraphicsDevice graphics, ContentManager content)
        {
            instance = new BulletManager(graphics, content);
        }

        #endregion

        #region Updating

        public static void Update(float dt)
        {
            if (instance == null)
                throw new InvalidOperationException("Bullet manager is not initialized");

            instance.UpdateInternal(dt);
        }

        /// <summary>
        /// Iterates from the end so RemoveAt(i) never shifts unvisited bullets. Bullets fired
        /// during the pass by edge triggers are appended past i and are first updated next frame.
        /// </summary>
        private void UpdateInternal(float dt)
        {
            if (this.bullets.Count == 0)
                return;

            for (int i = this.bullets.Count - 1; i >= 0; i--)
            {
                Bullet bullet = this.bullets[i];

                if (BulletManager.OnBulletUpdate != null)
                    BulletManager.OnBulletUpdate(bullet);

                // Bullets disabled since the last pass, or by the callback above, return to the
                // pool before any edge handling.
                if (!bullet.IsEnabled)
                {
                    instance.pool.Enqueue(bullet);
                    instance.bullets.RemoveAt(i);
                    continue;
                }

                // Each edge block runs only while the bullet is still enabled, so a bullet
                // deactivated at one edge is not checked at later edges and cannot trigger twice.
                if (bullet.IsEnabled)
                {
                    // Masking with TriggerTop keeps only the top-edge bits of Collision. LiveTop
                    // leaves the bullet alone at this edge, and values matching no case fall to
                    // default expiry.
                    switch (bullet.Definition.Collision & CollisionMode.TriggerTop)
                    {
                        case CollisionMode.LiveTop:
                            break;
                        case CollisionMode.BounceTop:
                            {
                                // With no bounces left, a bouncing bullet expires like the default
                                // case.
                                if (bullet.BounceCount == 0)
                                {
                                    if (bullet.BulletPosition.Y < BulletManager.ExpireTop)
                                        bullet.Deactivate();
                                }
                                else if (bullet.BulletPosition.Y < BulletManager.ScreenTop + bullet.Definition.Radius)
                                {
                                    bullet.BounceCount--;

                                    // Reflecting off a horizontal edge negates the heading's Y:
                                    // atan2(-sin d, cos d) = -d, e.g. π/4 becomes -π/4.
                                    Vector2 heading = Vector2.Zero;
                                    heading.X = (float)Math.Cos(bullet.BulletDirection);
                                    heading.Y = (float)Math.Sin(bullet.BulletDirection);
                                    bullet.BulletDirection = (float)Math.Atan2(-heading.Y, heading.X);
                                }

                                break;
                            }
                        case CollisionMode.TriggerTop:
                            {
                                if (bullet.BulletPosition.Y < BulletManager.ScreenTop + bullet.Definition.Radius)
                                {
                                    // The collision bullet starts from this bullet with normal (0,
                                    // 1), pointing back into the playfield. A null CollisionBullet
                                    // makes Fire return, so the bullet just disappears.
                                    BulletManager.Fire(bullet.Definition.CollisionBullet, bullet, 1f, new Vector2(0, 1));
                                    bullet.Deactivate();
                                }
                            }
                            break;
                        default:
                            {
                                if (bullet.BulletPosition.Y < BulletManager.ExpireTop)
                                    bullet.Deactivate();

                                break;
                            }
                    }
                }

                if (bullet.IsEnabled)
                {
                    switch (bullet.Definition.Collision & CollisionMode.TriggerBottom)
                    {
                        case CollisionMode.LiveBottom:
                            break;
                        case CollisionMode.BounceBottom:
                            {
                                if (bullet.BounceCount == 0)
                                {
                                    if (bullet.BulletPosition.Y > BulletManager.ExpireBottom)
                                        bullet.Deactivate();
                                }
                                else if (bullet.BulletPosition.Y > BulletManager.ScreenBottom - bullet.Definition.Radius)
                                {
                                    bullet.BounceCount--;

                                    // Same reflection as at the top: the heading's Y is negated.
                                    Vector2 heading = Vector2.Zero;
                                    heading.X = (float)Math.Cos(bullet.BulletDirection);
                                    heading.Y = (float)Math.Sin(bullet.BulletDirection);
                                    bullet.BulletDirection = (float)Math.Atan2(-heading.Y, heading.X);
                                }

                                break;
                            }
                        case CollisionMode.TriggerBottom:
                            {
                                if (bullet.BulletPosition.Y > BulletManager.ScreenBottom - bullet.Definition.Radius)
                                {
                                    // Normal (0, -1) points back into the playfield from the
                                    // bottom edge.
                                    BulletManager.Fire(bullet.Definition.CollisionBullet, bullet, 1f, new Vector2(0, -1));
                                    bullet.Deactivate();
                                }
                            }
                            break;
                        default:
                            {
                                if (bullet.BulletPosition.Y > BulletManager.ExpireBottom)
                                    bullet.Deactivate();

                                break;
                            }
                    }
                }

                if (bullet.IsEnabled)
                {
                    switch (bullet.Definition.Collision & CollisionMode.TriggerLeft)
                    {
                        case CollisionMode.LiveLeft:
                            break;
                        case CollisionMode.BounceLeft:
                            {
                                if (bullet.BounceCount == 0)
                                {
                                    if (bullet.BulletPosition.X < BulletManager.ExpireLeft)
                                        bullet.Deactivate();
                                }
                                else if (bullet.BulletPosition.X < BulletManager.ScreenLeft + bullet.Definition.Radius)
                                {
                                    bullet.BounceCount--;

                                    // Reflecting off a vertical edge negates X: atan2(sin d, -cos
                                    // d) = π - d, e.g. a heading of 0 becomes π.
                                    Vector2 heading = Vector2.Zero;
                                    heading.X = (float)Math.Cos(bullet.BulletDirection);
                                    heading.Y = (float)Math.Sin(bullet.BulletDirection);
                                    bullet.BulletDirection = (float)Math.Atan2(heading.Y, -heading.X);
                                }

                                break;
                            }
                        case CollisionMode.TriggerLeft:
                            {
                                if (bullet.BulletPosition.X < BulletManager.ScreenLeft + bullet.Definition.Radius)
                                {
                                    // Normal (1, 0) points into the playfield from the left edge.
                                    BulletManager.Fire(bullet.Definition.CollisionBullet, bullet, 1f, new Vector2(1, 0));
                                    bullet.Deactivate();
                                }
                            }
                            break;
                        default:
                            {
                                if (bullet.BulletPosition.X < BulletManager.ExpireLeft)
                                    bullet.Deactivate();

                                break;
                            }
                    }
                }

                if (bullet.IsEnabled)
                {
                    switch (bullet.Definition.Collision & CollisionMode.TriggerRight)
                    {
                        case CollisionMode.LiveRight:
                            break;
                        case CollisionMode.BounceRight:
                            {
                                if (bullet.BounceCount == 0)
                                {
                                    if (bullet.BulletPosition.X > BulletManager.ExpireRight)
                                        bullet.Deactivate();
                                }
                                else if (bullet.BulletPosition.X > BulletManager.ScreenRight - bullet.Definition.Radius)
                                {
                                    bullet.BounceCount--;

                                    Vector2 heading = Vector2.Zero;
                                    heading.X = (float)Math.Cos(bullet.BulletDirection);
                                    heading.Y = (float)Math.Sin(bullet.BulletDirection);
                                    bullet.BulletDirection = (float)Math.Atan2(heading.Y, -heading.X);
                                }

                                break;
                            }
                        case CollisionMode.TriggerRight:
                            {
                                if (bullet.BulletPosition.X > BulletManager.ScreenRight - bullet.Definition.Radius)
                                {
                                    // Normal (-1, 0) points into the playfield from the right
                                    // edge.
                                    BulletManager.Fire(bullet.Definition.CollisionBullet, bullet, 1f, new Vector2(-1, 0));
                                    bullet.Deactivate();
                                }
                            }
                            break;
                        default:
                            {
                                if (bullet.BulletPosition.X > BulletManager.ExpireRight)
                                    bullet.Deactivate();

                                break;
                            }
                    }
                }

                // Only bullets that survive all four edges move. The check after it pools bullets
                // deactivated by an edge or by their own Update.
                if (bullet.IsEnabled)
                    bullet.Update(dt);

                if (!bullet.IsEnabled)
                {
                    instance.pool.Enqueue(bullet);
                    instance.bullets.RemoveAt(i);
                }
            }
        }

        #endregion

        #region Drawing

        public static void Draw(Camera camera)
        {
            if (instance == null)
                throw new InvalidOperationException("Bullet manager is not initialized");

            instance.bulletEffectView.SetValue(camera.ViewMatrix);
            instance.DrawInternal();
        }

        private void DrawInternal()
        {
            if (this.bullets.Count == 0)
                return;

            // Writes each active bullet into the next ring slot, wrapping after slot 1499, so this
            // frame's data fills slots from startBulletIndex onward.
            for (int i = 0; i < this.bullets.Count; i++)
            {
                Bullet bullet = this.bullets[i];

                // Atlas cell from Index: column Index % 4, row Index / 4, e.g. 27 gives column 3,
                // row 6.
                int x = bullet.Definition.Index % 4;
                int y = bullet.Definition.Index / 4;

                int offset = this.currentBulletIndex * 3;

                // All three vertices share centre, rotation and color; only Corner, set in the
                // constructor, differs between them. The factor 100 matches the projection's
                // 1280-unit width.
                this.vertices[offset].PositionRotation = new Vector3(bullet.position * 100f, bullet.direction);
                this.vertices[offset + 1].PositionRotation = new Vector3(bullet.position * 100f, bullet.direction);
                this.vertices[offset + 2].PositionRotation = new Vector3(bullet.position * 100f, bullet.direction);

                this.vertices[offset].Color = bullet.Color;
                this.vertices[offset + 1].Color = bullet.Color;
                this.vertices[offset + 2].Color = bullet.Color;

                // Odd rows mirror the triangle horizontally, putting the apex on the cell's left
                // edge. For Index 27 (even row 6) the coordinates are (0.75, 1.0), (0.75, 0.75)
                // and apex (1.0, 0.875).
                if (y % 2 == 0)
                {
                    this.vertices[offset].TextureCoordinate = new Vector2(x * uX, y * uY + uX);
                    this.vertices[offset + 1].TextureCoordinate = new Vector2(x * uX, y * uY);
                    this.vertices[offset + 2].TextureCoordinate = new Vector2(x * uX + uX, y * uY + uY);
                }
                else
                {
                    this.vertices[offset].TextureCoordinate = new Vector2(x * uX + uX, y * uY);
                    this.vertices[offset + 1].TextureCoordinate = new Vector2(x * uX + uX, y * uY + uX);
                    this.vertices[offset + 2].TextureCoordinate = new Vector2(x * uX, y * uY + uY);
                }

                this.currentBulletIndex++;

                if (this.currentBulletIndex >= BulletManager.MaxBulletCount)
                    this.currentBulletIndex = 0;
            }

            int stride = BulletVertex.VertexDeclaration.VertexStride;

            this.graphics.BlendState = BlendState.AlphaBlend;
            this.graphics.Textures[0] = this.bulletTexture;

            this.bulletEffect.CurrentTechnique.Passes[0].Apply();

            // The written range wrapped. E.g. start 1400 with 200 bullets fills slots 1400–1499
            // and 0–99, leaving currentBulletIndex at 100, so two uploads and two draws follow:
            // 100 triangles from index 4200 and 100 from index 0.
            if (this.startBulletIndex + this.bullets.Count > BulletManager.MaxBulletCount)
            {
                this.vertexBuffer.SetData(
                    this.startBulletIndex * 3 * stride,
                    this.vertices,
                    this.startBulletIndex * 3,
                    (BulletManager.MaxBulletCount - this.startBulletIndex) * 3,
                    stride,
                    SetDataOptions.NoOverwrite);

                if (this.currentBulletIndex > 0)
                    this.vertexBuffer.SetData(
                        0,
                        this.vertices,
                        0,
                        this.currentBulletIndex * 3,
                        stride,
                        SetDataOptions.NoOverwrite);

                this.graphics.SetVertexBuffer(this.vertexBuffer);
                this.graphics.Indices = this.indexBuffer;

                // Indices are sequential, so index start*3 addresses slot start's vertices; one
                // triangle per bullet.
                this.graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0,
                    this.startBulletIndex * 3,
                    BulletManager.MaxBulletCount - this.startBulletIndex);

                if (this.currentBulletIndex > 0)
                    this.graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0,
                        0, this.currentBulletIndex);
            }
            else
            {
                // Back at slot 0 the upload uses Discard so the driver can supply a fresh buffer;
                // otherwise NoOverwrite appends after data that earlier draws may still be
                // reading.
                this.vertexBuffer.SetData(
                    this.startBulletIndex * 3 * stride,
                    this.vertices,
                    this.startBulletIndex * 3,
                    this.bullets.Count * 3,
                    stride,
                    this.startBulletIndex == 0 ? SetDataOptions.Discard : SetDataOptions.NoOverwrite);

                this.graphics.SetVertexBuffer(this.vertexBuffer);
                this.graphics.Indices = this.indexBuffer;

                this.graphics.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0,
                    this.startBulletIndex * 3, this.bullets.Count);
            }

            // Next frame continues after this frame's slots rather than rewriting them.
            this.startBulletIndex = this.currentBulletIndex;

            // Unbinding keeps later draw calls from picking up the bullet buffers.
            this.graphics.SetVertexBuffer(null);
            this.graphics.Indices = null;
        }

        #endregion


        #region Firing

        public static void Fire(BulletDefinition def, IBullet source)
        {
            Fire(def, source, 1f, null);
        }

        public static void Fire(BulletDefinition def, IBullet source, float mu)
        {
            Fire(def, source, mu, null);
        }

        /// <summary>
        /// Drops the shot without notice when def is null or all 1500 bullets are active. If
        /// Activate leaves the bullet disabled, it goes straight back to the pool.
        /// </summary>
        public static void Fire(BulletDefinition def, IBullet source, float mu, Vector2? normal)
        {
            if (def == null)
                return;

            if (instance.pool.Count == 0)
                return;

            Bullet bullet = instance.pool.Dequeue();
            bullet.Activate(def, source, mu, normal);

            if (bullet.IsEnabled)
                instance.bullets.Add(bullet);
            else
                instance.pool.Enqueue(bullet);
        }

        /// <summary>
        /// Fires only when the source is strictly farther than distance from the target, e.g.
        /// distance 1.5 fires at a target 2 away but not at 1 or 1.5.
        /// </summary>
        public static void FireWithRangeCheck(float distance, BulletDefinition def, IBullet source)
        {
            float targetDistance = Vector2.Distance(source.BulletPosition, BulletManager.TargetPosition(source));

            if (targetDistance > distance)
                Fire(def, source);
        }

        #endregion

        #region Clearing

        /// <summary>
        /// Returns every bullet to the pool at once without raising OnBulletDestroy.
        /// </summary>
        public static void Clear()
        {
            if (instance == null)
                throw new InvalidOperationException("Bullet manager is not initialized");

            for (int i = instance.bullets.Count - 1; i >= 0; i--)
            {
                instance.bullets[i].Deactivate();
                instance.pool.Enqueue(instance.bullets[i]);
            }

            instance.bullets.Clear();
        }

        /// <summary>
        /// Owner is tested as flags, so a bullet matches if its Definition.Owner shares any bit
        /// with owner. Matches are killed, not removed, here; UpdateInternal pools whichever of
        /// them end up disabled.
        /// </summary>
        public static void Clear(Owner owner, bool triggerPowerup = false)
        {
            if (instance == null)
                throw new InvalidOperationException("Bullet manager is not initialized");

            for (int i = instance.bullets.Count - 1; i >= 0; i--)
            {
                Bullet bullet = instance.bullets[i];

                if ((bullet.IsEnabled) && ((bullet.Definition.Owner & owner) > 0))
                {
                    if (BulletManager.OnBulletDestroy != null)
                        BulletManager.OnBulletDestroy(bullet, triggerPowerup);

                    bullet.Kill();
                }
            }
        }

        public static void Clear(Vector2 position, float radius, Owner owner, bool triggerPowerup)
        {
            if (instance == null)
                throw new InvalidOperationException("Bullet manager is not initialized");

            // Comparing squared distances avoids a square root. E.g. radius 2 gives 4: a bullet at
            // offset (1, 1), squared distance 2, is cleared, and one exactly 2 away is not.
            float radiusSquared = radius * radius;

            for (int i = instance.bullets.Count - 1; i >= 0; i--)
            {
                Bullet bullet = instance.bullets[i];

                if ((bullet.IsEnabled) && ((bullet.Definition.Owner & owner) > 0))
                {
                    float distanceSquared =
                        (position.X - bullet.BulletPosition.X) *
                        (position.X - bullet.BulletPosition.X) +
                        (position.Y - bullet.BulletPosition.Y) *
                        (position.Y - bullet.BulletPosition.Y);

                    if (distanceSquared < radiusSquared)
                    {
                        if (BulletManager.OnBulletDestroy != null)
                            BulletManager.OnBulletDestroy(bullet, triggerPowerup);

                        bullet.Kill();
                    }
                }
            }
        }

        #endregion
    }
}
