using System.Linq;
using Microsoft.Xna.Framework;

namespace IxteTia.Escapement.Particles
{
	/// <summary>
	/// Particle Emitter which emits from a single point.
	/// </summary>
	public class PointEmitter : Emitter
	{

	}
}
