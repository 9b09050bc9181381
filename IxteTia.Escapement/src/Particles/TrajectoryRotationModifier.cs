using System;
using Microsoft.Xna.Framework;

namespace IxteTia.Escapement.Particles {
	/// <summary>
	/// A modifier which rotates particles along their trajectories.
	/// </summary>
	public sealed class TrajectoryRotationModifier : ParticleModifier {
		/// <summary>
		/// The rotation offset in radians.
		/// </summary>
		public float RotationOffset;

		/// <summary>
		/// Create a new instance of this modifier with no offset.
		/// </summary>
		public TrajectoryRotationModifier() {
		}

		/// <summary>
		/// Create a new instance of this modifier with a specific rotation offset.
		/// </summary>
		/// <param name="rotationOffset">The offset in radians</param>
		public TrajectoryRotationModifier(float rotationOffset) {
			RotationOffset = rotationOffset;
		}

		///<inheritdoc />
		protected internal override void Process(float dt, Particle particle) {
			// Rotation is the velocity's heading plus the offset, wrapped to [-π, π]; velocity (0,
			// 1) with offset π gives 3π/2, stored as -π/2. A zero velocity yields just the offset.
			particle.Rotation = MathHelper.WrapAngle((float)Math.Atan2(particle.Velocity.Y, particle.Velocity.X) + RotationOffset);
		}
	}
}
