/*
 * Defines per-particle state and two modifiers that drive scale and color from a particle's Age.
 * Each modifier's Process eases Age with its Ease setting and lerps between its start and end
 * values, overwriting the particle's Scale or its red, green and blue channels on every call.
 * Neither modifier uses dt.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.Xna.Framework.Content;
using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Particles
{
    public class Particle
    {
        public Emitter Emitter;
        public Vector2 Position;
        public Vector2 Velocity;
        public float Rotation;
        public float RotationVelocity;
        public Vector2 Scale;
        public float Red;
        public float Green;
        public float Blue;
        public float Alpha;
        public float Time;
        public float Age;

        public Color Color
        {
            // Returns premultiplied color, because the XNA Color multiply scales all four channels
            // by Alpha. Setting (255, 0, 0, 128) stores Red 1 and Alpha of about 0.5, and reading
            // it back gives about (128, 0, 0, 128).
            get { return new Color(Red, Green, Blue) * Alpha; }
            set
            {
                Vector4 color = value.ToVector4();
                Red = color.X;
                Green = color.Y;
                Blue = color.Z;
                Alpha = color.W;
            }
        }
    }

    public class ScaleInterpolator : ParticleModifier
    {
        #region Properties.

        public Vector2 StartScale;
        public Vector2 EndScale;

        [ContentSerializer(Optional = true)]
        public Ease Ease = Ease.Linear;

        #endregion

        #region Constructors.

        public ScaleInterpolator()
        {

        }

        public ScaleInterpolator(Vector2 startScale, Vector2 endScale)
            : this(startScale, endScale, Ease.Linear)
        {

        }

        public ScaleInterpolator(Vector2 startScale, Vector2 endScale, Ease ease)
        {
            StartScale = startScale;
            EndScale = endScale;
            Ease = ease;
        }

        #endregion

        #region Inherited.

        protected internal override void Process(float dt, Particle particle)
        {
            float lerp = Easing.Transform(Ease, particle.Age);

            // Scale is overwritten outright on each call, not added to.
            particle.Scale = Vector2.Lerp(StartScale, EndScale, lerp);
        }

        #endregion
    }

    public class ColorInterpolator : ParticleModifier
    {
        #region Properties.

        public Vector3 StartColor;

        public Vector3 EndColor;

        [ContentSerializer(Optional = true)]
        public Ease Ease = Ease.Linear;

        #endregion

        #region Constructors.

        public ColorInterpolator()
        {

        }

        /// <summary>
        /// This overload leaves Ease at its Linear default.
        /// </summary>
        public ColorInterpolator(Vector3 startColor, Vector3 endColor)
        {
            StartColor = startColor;
            EndColor = endColor;
        }

        public ColorInterpolator(Vector3 startColor, Vector3 endColor, Ease ease) : this(startColor, endColor)
        {
            Ease = ease;
        }

        #endregion

        #region Inherited.

        protected internal override void Process(float dt, Particle particle)
        {
            float lerp = Easing.Transform(Ease, particle.Age);

            Vector3 color = Vector3.Lerp(StartColor, EndColor, lerp);

            // Only red, green and blue are written here; Alpha keeps whatever value it already
            // had.
            particle.Red = color.X;
            particle.Green = color.Y;
            particle.Blue = color.Z;
        }

        #endregion
    }
}
