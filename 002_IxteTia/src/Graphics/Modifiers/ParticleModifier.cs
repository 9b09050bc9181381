using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.Xna.Framework.Content;

namespace IxteTia.Escapement.Particles
{
    /// <summary>
    /// An abstract base class for modifying all of an emitter's particles at once as time passes.
    /// </summary>
    public abstract class ParticleModifier
    {
        protected internal abstract void Process(float dt, Particle particle);
    }
}
