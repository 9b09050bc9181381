namespace IxteTia.Escapement.Particles
{
    using Microsoft.Xna.Framework;
    using IxteTia.Escapement.Utility;

    /// <summary>
    /// Base class for tempaltes to modify particle properties.
    /// </summary>
    public abstract class ParticleModifier
    {
        /// <summary>
        /// Called once per particle update with dt in seconds. The interpolators below ignore dt
        /// and compute Alpha from particle.Age alone, so repeated calls give the same result.
        /// </summary>
        protected internal abstract void Process(float dt, Particle particle);
    }

    /// <summary>
    /// Generic liner interpolate ParticleModifier.
    /// </summary>
    public class AlphaInterpolator : ParticleModifier
    {
        /// <summary>
        /// Starting value.
        /// </summary>
        public float StartAlpha;

        /// <summary>
        /// Ending value.
        /// </summary>
        public float EndAlpha;

        /// <summary>
        /// Easing function.
        /// </summary>
        [Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
        public Ease Ease = Ease.Linear;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlphaInterpolator"/> class.
        /// </summary>
        public AlphaInterpolator() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlphaInterpolator"/> class.
        /// </summary>
        public AlphaInterpolator(float startAlpha, float endAlpha)
        {
            this.StartAlpha = startAlpha;
            this.EndAlpha = endAlpha;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AlphaInterpolator"/> class.
        /// </summary>
        public AlphaInterpolator(float startAlpha, float endAlpha, Ease ease)
        {
            this.StartAlpha = startAlpha;
            this.EndAlpha = endAlpha;
            this.Ease = ease;
        }

        /// <summary>
        /// Processes a Particle.
        /// </summary>
        /// <param name="dt">Time elapsed, in seconds, since the last frame.</param>
        /// <param name="particle">Particle to update.</param>
        protected internal override void Process(float dt, Particle particle)
        {
            // Age goes straight to the ease, so it is read as a 0..1 fraction of lifetime.
            // MathHelper.Lerp does not clamp: t = 0.25 from 1 to 0 gives 0.75, and t outside 0..1
            // extrapolates.
            var t = Easing.Transform(Ease, particle.Age);
            particle.Alpha = MathHelper.Lerp(StartAlpha, EndAlpha, t);
        }
    }

    /// <summary>
    /// Generic liner interpolate ParticleModifier.
    /// </summary>
    public class Alpha3Interpolator : ParticleModifier
    {
        /// <summary>
        /// Starting value.
        /// </summary>
        public float StartAlpha;

        /// <summary>
        /// Middle value.
        /// </summary>
        public float MidAlpha;

        /// <summary>
        /// Ending value.
        /// </summary>
        public float EndAlpha;

        /// <summary>
        /// Age fraction at which MidAlpha is reached. It is optional in content, so leaving it out
        /// keeps 0.5.
        /// </summary>
        [Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
        public float MidPoint = 0.5f;

        /// <summary>
        /// Easing function.
        /// </summary>
        [Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
        public Ease EaseIn = Ease.Linear;

        /// <summary>
        /// Eases the segment after MidPoint, while EaseIn eases the one before.
        /// </summary>
        [Microsoft.Xna.Framework.Content.ContentSerializer(Optional = true)]
        public Ease EaseOut = Ease.Linear;

        /// <summary>
        /// Initializes a new instance of the <see cref="Alpha3Interpolator"/> class.
        /// </summary>
        public Alpha3Interpolator() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Alpha3Interpolator"/> class.
        /// </summary>
        public Alpha3Interpolator(float startAlpha, float midAlpha, float endAlpha)
        {
            this.StartAlpha = startAlpha;
            this.MidAlpha = midAlpha;
            this.EndAlpha = endAlpha;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Alpha3Interpolator"/> class.
        /// </summary>
        public Alpha3Interpolator(float startAlpha, float midAlpha, float endAlpha, float midPoint, Ease ease)
        {
            this.StartAlpha = startAlpha;
            this.MidAlpha = midAlpha;
            this.EndAlpha = endAlpha;
            this.MidPoint = midPoint;
            this.EaseIn = ease;
            this.EaseOut = ease;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Alpha3Interpolator"/> class.
        /// </summary>
        public Alpha3Interpolator(float startAlpha, float midAlpha, float endAlpha, float midPoint, Ease easeIn, Ease easeOut)
        {
            this.StartAlpha = startAlpha;
            this.MidAlpha = midAlpha;
            this.EndAlpha = endAlpha;
            this.MidPoint = midPoint;
            this.EaseIn = easeIn;
            this.EaseOut = easeOut;
        }

        /// <summary>
        /// Processes a Particle.
        /// </summary>
        /// <param name="dt">Time elapsed, in seconds, since the last frame.</param>
        /// <param name="particle">Particle to update.</param>
        protected internal override void Process(float dt, Particle particle)
        {
            // Each segment is rescaled to its own 0..1 input. With MidPoint 0.4, Age 0.2 feeds 0.5
            // to EaseIn and Age 0.7 feeds 0.5 to EaseOut. MidPoint must stay below 1, or the
            // divisor in the second branch becomes zero.
            if (particle.Age < MidPoint)
            {
                var t = Easing.Transform(EaseIn, particle.Age / MidPoint);
                particle.Alpha = MathHelper.Lerp(StartAlpha, MidAlpha, t);
            }
            else
            {
                // Age equal to MidPoint lands here with input 0, so an ease that maps 0 to 0
                // starts this segment at MidAlpha.
                var t = Easing.Transform(EaseOut, ((particle.Age - MidPoint) / (1f - MidPoint)));
                particle.Alpha = MathHelper.Lerp(MidAlpha, EndAlpha, t);
            }
        }
    }
}
