/*
 * Holds a 2D camera's position, rotation and scale and turns them into the view matrix its
 * Compositor renders with. Setters only mark the matrix dirty, and Draw rebuilds it lazily before
 * handing the camera to the Compositor. Update decays an optional screen shake set by SetQuake.
 * While shake remains, Draw rebuilds the matrix every frame with a fresh random vertical offset.
 * Compositor must be assigned before Initialize, Dispose or Draw, since each calls through to it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement.Rendering;
using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement
{
    /// <summary>
    /// The render type for a camera
    /// </summary>
    public class Camera
    {
        #region Public Variables

        /// <summary>
        /// References the scene and is set just before adding to the scene
        /// </summary>
        public Scene Scene { get; internal set; }

        public bool IsActive { get; set; }

        public bool IsVisible { get; set; }

        public bool IsOrthographic { get; set; }

        public Compositor Compositor { get; set; }

        /// <summary>
        /// Offset position of this camera
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set 
            { 
                position = value;
                // Setting dirty defers the matrix rebuild to the next Draw.
                dirty = true;
            }
        }
        /// <summary>
        /// Offset rotation of this camera
        /// </summary>
        public float Rotation
        {
            get { return rotation; }
            set 
            { 
                rotation = value;
                dirty = true;
            }
        }

        /// <summary>
        /// Offset scale of this camera
        /// </summary>
        public Vector2 Scale
        {
            get { return scale; }
            set 
            { 
                scale = value;
                dirty = true;
            }
        }

        public Matrix ViewMatrix { get { return view; } }
        #endregion

        #region Variable protected members, properties, and constructors

        private Vector2 position = Vector2.Zero;
        private float rotation;
        private Vector2 scale = Vector2.One;

        public Camera() : this(Color.Transparent)
        {
        }
        public Camera(Color clearColor)
        {
            this.IsActive = false;
            this.IsVisible = true;
        }
        #endregion

        #region Virtual Methods

        public virtual void Initialize()
        {
            Compositor.Initialize();
        }

        public virtual void Dispose()
        {
            Compositor.Dispose();
        }

        bool dirty = true;
        Matrix view = Matrix.Identity;
        float quakeIntensity;
        float quakeFalloff;

        // Called just before Draw to update this camera
        public virtual void Update()
        {
            if (quakeIntensity > 0)
            {
                // Shake decays by quakeFalloff per unit of Scene.Elapsed: intensity 1, falloff 4
                // and elapsed 0.3 give -0.2, which the branch below clamps to 0.
                quakeIntensity -= quakeFalloff * Scene.Elapsed;
                if (quakeIntensity < 0)
                {
                    // Marking the matrix dirty makes the next Draw rebuild it without the last
                    // random offset.
                    dirty = true;
                    quakeIntensity = 0;
                }                
            }
        }

        // Called when this camera is being rendered
        public void Draw()
        {
            if (dirty || quakeIntensity > 0)
            {
                // XNA matrices multiply row vectors left to right, so points are translated first,
                // then rotated about the origin, then scaled. Position is in meters and is
                // converted to pixels in the translation.
                view = Matrix.Identity;
                if (position != Vector2.Zero)
                {
                    view *= Matrix.CreateTranslation(-position.X * Global.PixelsPerMeter, -position.Y * Global.PixelsPerMeter, 0f);
                }
                if (rotation != 0)
                {
                    view *= Matrix.CreateRotationZ(rotation);
                }
                if (scale != Vector2.One)
                {
                    view *= Matrix.CreateScale(scale.X, scale.Y, 1f);
                }
                if (quakeIntensity > 0 && Scene.IsActive)
                {
                    // The shake is a vertical offset drawn from the range -quakeIntensity to
                    // quakeIntensity, and it is skipped while the scene is inactive.
                    view *= Matrix.CreateTranslation(0, RandomUtil.NextFloat(-quakeIntensity, quakeIntensity), 0);
                }
                dirty = false;
            }
            Compositor.Draw(this);
        }

        public void SetQuake(float intensity, float falloff)
        {
            // A new call replaces any shake already running rather than adding to it.
            quakeIntensity = intensity;
            quakeFalloff = falloff;
        }

        #endregion
    }

}
