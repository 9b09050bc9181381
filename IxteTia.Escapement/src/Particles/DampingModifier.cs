/*
 * Slows particle velocity each step in proportion to the velocity itself, as linear drag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.Xna.Framework.Content;

namespace IxteTia.Escapement.Particles
{
    public class DampingModifier : ParticleModifier
    {
        #region Properties.

        public float DampingCoefficient;

        #endregion

        #region Constructors.

        public DampingModifier()
        {

        }

        public DampingModifier(float dampingCoefficient)
        {
            DampingCoefficient = dampingCoefficient;
        }

        #endregion

        #region Inherited.

        protected internal override void Process(float dt, Particle particle)
        {
            // Velocity is scaled by 1 - DampingCoefficient * dt. With a coefficient of 2 and dt of
            // 0.1, it keeps 80% per step; a product above 1 reverses the direction.
            float force = -DampingCoefficient * dt;

            particle.Velocity += particle.Velocity * force;
        }

        #endregion
    }
}
