/*
 * Action holding an Intensity and a Falloff value.
 */
using Microsoft.Xna.Framework;

using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class SetQuake : IBulletAction
    {
        public float Intensity
        { get; set; }

        public float Falloff
        { get; set; }

        public string GetActionType
        {
            get { return "SetQuake"; }
        }

        /// <summary>
        /// Both values default to zero.
        /// </summary>
        public SetQuake()
        {
            this.Intensity = 0;
            this.Falloff = 0;
        }

        public SetQuake(float intensity, float falloff)
        {
            this.Intensity = intensity;
            this.Falloff = falloff;
        }

        /// <summary>
        /// Both floats are value types, so the copy is fully independent.
        /// </summary>
        public IBulletAction Clone()
        {
            return new SetQuake(this.Intensity, this.Falloff);
        }
    }
}
