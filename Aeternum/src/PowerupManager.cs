/*
 * Keeps a fixed pool of powerup components that Initialize creates once, so Initialize must run
 * before Emit, Update or Clear. Emit moves powerups from the pool into the active list. Update
 * moves each active powerup and either collects it when it reaches the player or returns it to the
 * pool once it passes the left edge. Clear returns every active powerup. Pooled powerups stay in
 * the layer while hidden, and only IsVisible is switched.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// The item drops: a pool of powerups on the "Powerups" layer that pop out, drift towards the left edge
    /// and are collected by the player (all at once when the player goes past the point of collection).
    /// </summary>
    internal static class PowerupManager
    {
        private const float FallSpeed = 1.5f;
        private const float FallAcceleration = 3.0f;
        private const float CollectSpeed = 12.0f;
        private const float CollectRadius = 0.5f;

        private const int PowerValue = 5;
        private const int BombValue = 50;

        private static readonly Color[] colors = {
            Color.White, Color.LightSkyBlue, Color.Red, Color.Plum, Color.LimeGreen, Color.HotPink
        };

        private static Queue<Powerup> pool;
        private static List<Powerup> powerups;

        public static ComponentLayer Instance { get; private set; }

        public static void Initialize(int capacity)
        {
            var texture = AeternumGame.GlobalContent.Load<Texture2D>(@"Textures\powerup");

            pool = new Queue<Powerup>(capacity);
            powerups = new List<Powerup>(capacity);
            Instance = new ComponentLayer("Powerups", capacity);

            for (int i = 0; i < capacity; i++)
            {
                var powerup = new Powerup { Texture = texture, IsVisible = false };
                Instance.Add(powerup);
                pool.Enqueue(powerup);
            }
        }

        public static void Emit(Vector2 position, PowerupType type, bool collect, int count)
        {
            // Emission stops when the pool runs dry, so fewer than count items can appear and the
            // rest of the request is dropped.
            for (int i = 0; i < count && pool.Count > 0; i++)
            {
                var powerup = pool.Dequeue();
                powerup.Type = type;
                powerup.IsCollecting = collect;
                powerup.Age = 0;
                powerup.Position = position;
                // A single item starts moving right at 1.5, while several items scatter in random
                // directions at speeds from 1 to 3.
                powerup.Velocity = count > 1 ? RandomUtil.NextUnitVector2() * RandomUtil.NextFloat(1.0f, 3.0f) : new Vector2(1.5f, 0);
                // The colour is looked up by the type's integer value, so the order of colors
                // follows the order of PowerupType.
                powerup.Color = colors[(int)type];
                powerup.Scale = new Vector2(type == PowerupType.Bullet ? 0.5f : 1.0f);
                powerup.IsVisible = true;
                powerups.Add(powerup);
            }
        }

        public static void Update(float dt)
        {
            var player = Session.Player;
            // Once the player's X passes Session.PointOfCollection, every active powerup is
            // switched to homing on that frame.
            bool collectAll = player.X > Session.PointOfCollection;

            // The loop runs backwards because Recycle moves the last element into slot i. That
            // element has already been processed this frame, so none is skipped or updated twice.
            for (int i = powerups.Count - 1; i >= 0; i--)
            {
                var powerup = powerups[i];
                powerup.Age += dt;

                Vector2 toPlayer = player.Position - powerup.Position;
                // Squared lengths are compared to avoid a square root: a radius of 0.5 becomes a
                // threshold of 0.25.
                if (toPlayer.LengthSquared() < CollectRadius * CollectRadius)
                {
                    Collect(powerup.Type);
                    Recycle(i);
                    continue;
                }

                if (collectAll)
                {
                    powerup.IsCollecting = true;
                }

                if (powerup.IsCollecting)
                {
                    // Homing powerups fly straight at the player at speed 12. Normalize never sees
                    // a zero vector here, because closer items were already collected above.
                    powerup.Velocity = Vector2.Normalize(toPlayer) * CollectSpeed;
                }
                else
                {
                    // Free items accelerate leftward by 3 per second until they reach -1.5. An
                    // item emitted at (1.5, 0) reaches that cap after one second, while Y loses
                    // 3·dt of its value on every frame.
                    powerup.Velocity.X = MathHelper.Max(powerup.Velocity.X - FallAcceleration * dt, -FallSpeed);
                    powerup.Velocity.Y -= powerup.Velocity.Y * FallAcceleration * dt;
                }

                powerup.Position += powerup.Velocity * dt;
                // The sprite is turned to face its direction of travel.
                powerup.Rotation = (float)Math.Atan2(powerup.Velocity.Y, powerup.Velocity.X);

                // This check runs after the collection test, so an item that leaves the screen on
                // the same frame it touches the player is still collected.
                if (powerup.X < -0.5f)
                {
                    Recycle(i);
                }
            }
        }

        public static void Clear()
        {
            for (int i = powerups.Count - 1; i >= 0; i--)
            {
                Recycle(i);
            }
        }

        private static void Collect(PowerupType type)
        {
            switch (type)
            {
                case PowerupType.Point:
                    ScoreManager.PointItemCollected();
                    break;
                case PowerupType.Power:
                    // At full power a power item counts as a point item
                    if (Session.Player.Power < Player.PowerMax)
                        Session.Player.Power += PowerValue;
                    else
                        ScoreManager.PointItemCollected();
                    break;
                case PowerupType.Bullet:
                    ScoreManager.BulletItemCollected();
                    break;
                case PowerupType.Bomb:
                    // Gives back what a bomb costs
                    Session.Player.Power += BombValue;
                    break;
                case PowerupType.Extend:
                    Session.Extend();
                    break;
            }

            // The pickup cue plays for every collected item, whichever branch ran.
            AudioManager.PlayCue("Pickup");
        }

        private static void Recycle(int index)
        {
            var powerup = powerups[index];
            powerup.IsVisible = false;
            pool.Enqueue(powerup);

            // The last item is swapped into the freed slot and removed from the end, which avoids
            // shifting the list but does not keep the order.
            powerups[index] = powerups[powerups.Count - 1];
            powerups.RemoveAt(powerups.Count - 1);
        }
    }
}
