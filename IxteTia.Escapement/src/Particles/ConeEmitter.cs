using System;
using Microsoft.Xna.Framework;
using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Particles {
    /// <summary>
    /// Emits particles from a given position in a given direction in a cone.
    /// </summary>
    public class ConeEmitter : Emitter {
        #region Properties
        /// <summary>
        /// Direction of which to emit particles
        /// </summary>
        public Expression Direction { get; set; }

        /// <summary>
        /// Spread of the cone in radians
        /// </summary>
        public Expression Spread { get; set; }
        #endregion

        /// <summary>
        /// Generates a starting offset and force for a particle.
        /// </summary>
        /// <param name="offset">Offset from emitter position to center of cone</param>
        /// <param name="force">Direction vector of movement</param>
        protected override void GenerateOffsetAndForce(out Vector2 offset, out Vector2 force) {
            // Find random angle within cone
            float halfSpread = Spread.Result() * 0.5f;
            // The angle lies within Direction ± Spread/2, in radians. With Direction 0 and Spread
            // π/2, it falls between -π/4 and π/4.
            float angle = RandomUtil.NextFloat((float)Direction - halfSpread, (float)Direction + halfSpread);

            // Set output parameters
            offset = Vector2.Zero;
            // Force is a unit vector carrying direction only. Offset stays zero, so particles
            // start at the emitter.
            force = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
        }
    }
}
