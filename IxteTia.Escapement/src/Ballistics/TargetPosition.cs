/*
 * Delegate that gives a target point for a given bullet source.
 */
using Microsoft.Xna.Framework;

namespace IxteTia.Escapement.Ballistics
{
    public delegate Vector2 TargetPositionDelegate(IBullet source);
}
