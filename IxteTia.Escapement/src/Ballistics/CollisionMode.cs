/*
 * Per-side collision behaviour packed into one byte, with two bits for each side. Top uses bits 0
 * to 1, right bits 2 to 3, bottom bits 4 to 5 and left bits 6 to 7. Flags can be combined across
 * sides.
 */
using System;

namespace IxteTia.Escapement.Ballistics
{
    [Flags]
    public enum CollisionMode
    {
        /// <summary>
        /// A side with both bits clear takes no Live, Bounce or Trigger mode, so DestroyAll has all
        /// four sides that way.
        /// </summary>
        DestroyAll    = 0, // 0000-0000
        LiveTop       = 1, // 0000-0001
        LiveRight     = 4, // 0000-0100
        LiveBottom    = 16, // 0001-0000
        LiveLeft      = 64, // 0100-0000
        LiveVertical  = LiveTop  | LiveBottom,                   // 0001-0001
        LiveHorizontal= LiveLeft | LiveRight,                    // 0100-0100
        LiveAll       = LiveVertical | LiveHorizontal,           // 0101-0101
        /// <summary>
        /// Bounce values set the upper bit of each side's pair, and Live values set the lower bit.
        /// </summary>
        BounceTop     = 2, // 0000-0010
        BounceRight   = 8, // 0000-1000
        BounceBottom  = 32, // 0010-0000
        BounceLeft    = 128, // 1000-0000
        BounceVertical= BounceTop  | BounceBottom,               // 0010-0010
        BounceHorizontal= BounceLeft | BounceRight,              // 1000-1000
        BounceAll     = BounceVertical | BounceHorizontal,       // 1010-1010
        /// <summary>
        /// Trigger sets both bits of a pair, so it equals that side's Mask value.
        /// </summary>
        TriggerTop    = 3, // 0000-0011
        TriggerRight  = 12, // 0000-1100
        TriggerBottom = 48, // 0011-0000
        TriggerLeft   = 192, // 1100-0000
        TriggerVertical= TriggerTop | TriggerBottom,             // 0011-0011
        TriggerHorizontal= TriggerLeft | TriggerRight,           // 1100-1100
        TriggerAll    = TriggerVertical | TriggerHorizontal,     // 1111-1111

        /// <summary>
        /// Each Kill value leaves exactly one side's bits clear, for example the right side in
        /// KillRightOnly.
        /// </summary>
        KillRightOnly = LiveVertical | LiveLeft,
        KillLeftOnly = LiveVertical | LiveRight,
        KillLeftOnlyBounce = BounceVertical | BounceRight,
        KillLeftOnlyTrigger = TriggerVertical | TriggerRight,

        /// <summary>
        /// AND a mode with a mask to get that side's two bits; for example, mode &amp; MaskRight
        /// equal to 4 means LiveRight.
        /// </summary>
        MaskTop    = 3,
        MaskRight  = 12,
        MaskBottom = 48,
        MaskLeft   = 192,
    }
}
