/*
 * Tells value evaluation whether a BulletValue is read as a speed or a direction.
 */
namespace IxteTia.Escapement.Ballistics
{
    public enum BulletProperty
    {
        Speed,
        Direction
    }
}
