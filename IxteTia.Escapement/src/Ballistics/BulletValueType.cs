/*
 * Lists the eleven ways a BulletValue can be given, from Absolute to WTF.
 */
namespace IxteTia.Escapement.Ballistics
{
    public enum BulletValueType
    {
        Absolute,
        Relative,
        Multiple,
        Modulus,
        Sine,
        Aim,
        Sequence,
        SequenceMultiple,
        Recall,
        AimRecall,
        WTF
    }
}
