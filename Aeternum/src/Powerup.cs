/*
 * Holds a collectible's velocity, age, type and collecting flag on a TriSprite, with a fixed
 * origin.
 */
using Microsoft.Xna.Framework;
using IxteTia.Escapement.Components;

namespace IxteTia.Aeternum
{
    internal class Powerup : TriSprite
    {
        public Vector2 Velocity = Vector2.Zero;

        public float Age;
        public PowerupType Type;
        public bool IsCollecting;

        public Powerup()
        {
            Origin = new Vector2(20, 32);
        }
    }
}
