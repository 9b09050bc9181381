/*
 * Marks an action that carries a nested Actions block, as CmpValue does.
 */
namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public interface IHasActions
    {
        Actions Actions { get; }
    }
}
