/*
 * One level of a bullet's script: its Actions block, position in it and remaining repeats.
 */
using IxteTia.Escapement.Ballistics.BulletAction;

namespace IxteTia.Escapement.Ballistics
{
    public struct BulletScriptState
    {
        public byte Count;
        public Actions Actions;
        public byte Instruction;
    }
}
