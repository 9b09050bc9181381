/*
 * Bullet ownership flags. Hostile, Displaced and the Friendly names are aliases, so FriendlyBullet
 * and FriendlyProjectile cannot be told apart.
 */
using System;

namespace IxteTia.Escapement.Ballistics
{
    [Flags]
    public enum Owner
    {
        None = 0,
        Neutral = 1,
        Revenge = 2,
        Enemy = 4,
        Player = 8,
        Hostile = Enemy,
        Displaced = Revenge,
        FriendlyBullet = Player,
        FriendlyProjectile = Player,
    }
}
