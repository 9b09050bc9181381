/*
 * Horizontal alignment choices; Middle is another name for Center.
 */
namespace IxteTia.Escapement.Components
{
    public enum HorizontalAlign
    {
        Left,
        Center,
        Right,
        Middle = Center
    }
}
