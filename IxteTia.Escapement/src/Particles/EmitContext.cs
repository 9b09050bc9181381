/*
 * Per-emission data: current and old positions, rotation, depth, quantity and a Cancelled flag.
 */
using Microsoft.Xna.Framework;

namespace IxteTia.Escapement.Particles
{
    public struct EmitContext
    {
        public bool Cancelled;
        public Vector2 Position, OldPosition;
        public float Rotation;
        public int Depth, Quantity;
    }
}
