using Microsoft.Xna.Framework;

namespace IxteTia.Escapement.Particles
{
    /// <summary>
    /// A Particle Modifier which approximates gravity.
    /// </summary>
    public class LinearGravityModifier : ParticleModifier
    {
        /// <summary>
        /// Gravity vector to apply to the particles.
        /// </summary>
        public Vector2 Gravity;

        /// <summary>
        /// A new LinearGravityModifier instance with a gravity vector of [0,0].
        /// </summary>
        public LinearGravityModifier()
        {}

        /// <summary>
        /// A new LinearGravityModifier instance
        /// </summary>
        /// <param name="x">The x, or horizontal, gravity</param>
        /// <param name="y">The y, or vertical, gravity</param>
        public LinearGravityModifier(float x, float y)
        {
            Gravity = new Vector2(x, y);
        }

        /// <summary>
        /// A new LinearGravityModifier instance 
        /// </summary>
        /// <param name="gravity">Gravity vector to apply</param>
        public LinearGravityModifier(Vector2 gravity)
        {
            Gravity = gravity;
        }

        /// <summary>
        /// Internal method. Simply increments particle velocity by Gravity*dt.
        /// </summary>
        /// <param name="dt">Delta time, in seconds</param>
        /// <param name="particle">Particle to apply modifier to</param>
        protected internal override void Process(float dt, Particle particle)
        {
            // Only velocity changes here. For example, Gravity (0, 98) with dt 0.5 adds (0, 49)
            // per call. With the default [0,0] vector the call has no effect.
            particle.Velocity += Gravity * dt;
        }
    }
}
