/*
 * Two-value dialogue side choice, Left or Right.
 */
namespace IxteTia.Escapement.Game
{
    public enum DialogueSide
    {
        Left,
        Right,
    }
}
