/*
 * Kerning entry pairing a Second code with an offset Amount.
 */
namespace IxteTia.Escapement.Components
{
    public struct Kerning
    {
        public short Second;
        public short Amount;
    }
}
