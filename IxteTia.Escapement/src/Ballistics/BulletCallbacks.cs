/*
 * Delegate shapes for bullet notifications; the destroy form also carries a triggerPowerup flag.
 */
namespace IxteTia.Escapement.Ballistics
{
    public delegate void BulletCallback(Bullet bullet);
    public delegate void BulletDestroyCallback(Bullet bullet, bool triggerPowerup);
}
