/*
 * Places each particle at a random direction from the emitter, exactly at Radius when Shell is set
 * and otherwise at Radius scaled by RandomUtil.NextFloat(). With Radiate the particle moves along
 * that same direction; otherwise it gets an independent random direction.
 */
using Microsoft.Xna.Framework;
using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Particles
{
	public class CircleEmitter : Emitter
	{
		public float Radius { get; set; }
		public bool Shell { get; set; }
		public bool Radiate { get; set; }

		protected override void GenerateOffsetAndForce(out Vector2 offset, out Vector2 force)
		{
			Vector2 normalOffset = RandomUtil.NextUnitVector2();
			float magnitude = Shell ? Radius : Radius * RandomUtil.NextFloat();

			offset = normalOffset * magnitude;
			force = Radiate ? normalOffset : RandomUtil.NextUnitVector2();
		}
	}
}
