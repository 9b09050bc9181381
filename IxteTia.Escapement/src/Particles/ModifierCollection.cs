/*
 * List of particle modifiers. RunProcessors calls Process on each one, in list order, for one
 * particle and a time step dt.
 */
using System.Collections.Generic;

namespace IxteTia.Escapement.Particles
{
    public sealed class ModifierCollection : List<ParticleModifier>
    {
        internal void RunProcessors(float dt, Particle particle)
        {
            for (int i = 0; i < this.Count; i++) this[i].Process(dt, particle);
        }
    }
}
