/*
 * Position, direction and speed that a bullet exposes, each in a current and an Old form.
 * Direction and speed also have Previous and Stored forms, and those, with the old and stored
 * positions, are settable.
 */
using Microsoft.Xna.Framework;

namespace IxteTia.Escapement.Ballistics
{
    public interface IBullet
    {
        Vector2 BulletPosition { get; }
        Vector2 BulletPositionOld { get; set; }
        Vector2 BulletPositionStored { get; set; }
        float BulletDirection { get; }
        float BulletDirectionOld { get; }
        float BulletDirectionPrevious { get; set; }
        float BulletDirectionStored { get; set; }
        float BulletSpeed { get; }
        float BulletSpeedOld { get; }
        float BulletSpeedPrevious { get; set; }
        float BulletSpeedStored { get; set; }
    }
}
