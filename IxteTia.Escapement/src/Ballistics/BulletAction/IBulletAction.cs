/*
 * Contract for every script action: a display name and a Clone copy.
 */
namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public interface IBulletAction
    {
        string GetActionType { get; }

        IBulletAction Clone();
    }
}
