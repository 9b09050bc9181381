/*
 * Vertical alignment choices, including Baseline; Center is another name for Middle.
 */
namespace IxteTia.Escapement.Components
{
    public enum VerticalAlign
    {
        Top,
        Middle,
        Bottom,
        Baseline,
        Center = Middle
    }
}
