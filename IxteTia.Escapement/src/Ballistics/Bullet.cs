namespace IxteTia.Escapement.Ballistics {
    using System;
    using Microsoft.Xna.Framework;
    using IxteTia.Escapement.Game;
    using IxteTia.Escapement.Utility;

    /// <summary>
    /// Represents a bullet in the scene.
    /// </summary>
    public class Bullet : IBullet {
        /// <summary>
        /// A bullet lives at most 30 seconds. During the last 0.5 of those it fades out.
        /// </summary>
        private const float MaxTime = 30.0f;
        private const float FadeTime = 0.5f;

        /// <summary>
        /// Determines whether this instance is enabled.
        /// </summary>
        public bool IsEnabled;

        /// <summary>
        /// Obtains the color of the bullet.
        /// </summary>
        public Color Color;

        /// <summary>
        /// Determines how to draw this bullet.
        /// </summary>
        public BulletDefinition Definition;

        /// <summary>
        /// Obtains the lifetime of this bullet.
        /// </summary>
        public float Time;

        /// <summary>
        /// Remaining time before the bullet script continues.
        /// </summary>
        public float Wait;

        public bool IsGrazed;

        public byte BounceCount;

        public BulletScriptStack Script = new BulletScriptStack(4);

        internal Vector2 position;

        internal float direction;

        internal float speed;

        private float targetDirectionStart;

        private float targetDirectionEnd;

        private float targetDirectionTimer;

        private float targetDirectionTimespan;

        private float targetSpeedStart;

        private float targetSpeedEnd;

        private float targetSpeedTimer;

        private float targetSpeedTimespan;

        private Color targetColorStart;

        private Color targetColorEnd;

        private float targetColorTimer;

        private float targetColorTimespan;

        /// <summary>
        /// Clears the target direction so it will not interpolate.
        /// </summary>
        public void ClearTargetDirection() {
            targetDirectionTimer = 0.0f;
            targetDirectionTimespan = 0.0f;
        }

        /// <summary>
        /// Sets the target direction for interpolating.
        /// </summary>
        /// <param name="direction">Interpolates the current direction to this direction over the timespan.</param>
        /// <param name="time">Interpolates over this timespan.</param>
        public void SetTargetDirection(float direction, float time) {
            SetTargetDirection(direction, time, false);
        }

        /// <summary>
        /// Sets the target direction for interpolating.
        /// </summary>
        /// <param name="direction">Interpolates the current direction to this direction over the timespan.</param>
        /// <param name="time">Interpolates over this timespan.</param>
        /// <param name="useShortAngle">If the interpolation is <c>false</c> (default), then physically interpolate. This will cause the opposite spin as expected. If the interpolation is <c>true</c>, then the interpolation will stop taking the direction of shortest angle.</param>
        public void SetTargetDirection(float direction, float time, bool useShortAngle) {
            // Interpolation always starts from the current direction. With the short angle, the
            // end is start plus the difference wrapped to [-pi, pi]. For example, from 0.1 to 6.2
            // the end is about -0.08, a small clockwise turn instead of nearly a full circle.
            targetDirectionStart = BulletDirection;
            if (useShortAngle) {
                float spin = MathHelper.WrapAngle(direction - targetDirectionStart);
                targetDirectionEnd = targetDirectionStart + spin;
            } else {
                targetDirectionEnd = direction;
            }
            targetDirectionTimer = 0.0f;
            // Update interpolates only while the timespan is above zero. A time of 0 or less
            // leaves the direction unchanged rather than snapping to the target.
            targetDirectionTimespan = time;
        }

        /// <summary>
        /// Clears the target speed so it will not interpolate.
        /// </summary>
        public void ClearTargetSpeed() {
            targetSpeedTimer = 0.0f;
            targetSpeedTimespan = 0.0f;
        }

        /// <summary>
        /// Sets the target speed for interpolating.
        /// </summary>
        /// <param name="speed">Interpolating the current speed to this speed over the timespan.</param>
        /// <param name="time">Interpolating over this timespan.</param>
        public void SetTargetSpeed(float speed, float time) {
            targetSpeedStart = BulletSpeed;
            targetSpeedEnd = speed;
            targetSpeedTimer = 0.0f;
            targetSpeedTimespan = time;
        }

        /// <summary>
        /// Clears the target color so it will not interpolate.
        /// </summary>
        public void ClearTargetColor() {
            targetColorTimer = 0.0f;
            targetColorTimespan = 0.0f;
        }

        /// <summary>
        /// Sets the target color for interpolating.
        /// </summary>
        /// <param name="color">Interpolates the current color to this color over the timespan.</param>
        /// <param name="time">Interpolates over this timespan.</param>
        public void SetTargetColor(Color color, float time) {
            targetColorStart = Color;
            targetColorEnd = color;
            targetColorTimer = 0.0f;
            targetColorTimespan = time;
        }

        public void Update(float dt) {
            // Old values are taken before anything moves this frame. Activate lerps between the
            // old and current position to place bullets fired mid-frame.
            BulletPositionOld = BulletPosition;
            BulletDirectionOld = BulletDirection;
            BulletSpeedOld = BulletSpeed;

            Time += dt;
            // Expiry is checked first, so an expired bullet is disabled and skips movement and
            // script.
            if (Time > MaxTime) {
                Deactivate();
                return;
            }

            if (targetSpeedTimespan > 0.0f) {
                targetSpeedTimer += dt;
                if (targetSpeedTimer >= targetSpeedTimespan) {
                    BulletSpeed = targetSpeedEnd;
                    ClearTargetSpeed();
                } else {
                    // Linear in time. For example, start 2, end 6, span 1 and timer 0.25 give
                    // speed 3.
                    BulletSpeed = targetSpeedStart + (targetSpeedTimer * (targetSpeedEnd - targetSpeedStart) / targetSpeedTimespan);
                }
            }

            if (targetDirectionTimespan > 0.0f) {
                targetDirectionTimer += dt;
                if (targetDirectionTimer >= targetDirectionTimespan) {
                    // Reaching the timespan snaps exactly to the end value and clears, so a large
                    // dt never overshoots.
                    BulletDirection = targetDirectionEnd;
                    ClearTargetDirection();
                } else {
                    // Interpolated on the raw angle values, so the turn direction depends on how
                    // SetTargetDirection chose the end.
                    BulletDirection = targetDirectionStart + (targetDirectionTimer * (targetDirectionEnd - targetDirectionStart) / targetDirectionTimespan);
                }
            }

            if (targetColorTimespan > 0.0f) {
                targetColorTimer += dt;
                if (targetColorTimer >= targetColorTimespan) {
                    Color = targetColorEnd;
                    ClearTargetColor();
                } else {
                    Color = Color.Lerp(targetColorStart, targetColorEnd, targetColorTimer / targetColorTimespan);
                }
            }

            if (Time > MaxTime - FadeTime) {
                // Multiplies by remaining time over the remaining time one frame earlier, capped
                // at FadeTime. The product over frames equals remaining / FadeTime. With dt 0.1:
                // at Time 29.6 the factor is 0.4/0.5 = 0.8, and at 29.7 it is 0.3/0.4, giving 0.6
                // overall.
                Color *= (MaxTime - Time) / Math.Min(MaxTime - Time + dt, FadeTime);
            }

            // Moves along the current direction by speed times dt, after this frame's speed and
            // direction updates.
            if (BulletSpeed != 0.0f) {
                BulletPosition = new Vector2 {
                    X = BulletPosition.X + (float)Math.Cos(BulletDirection) * BulletSpeed * dt,
                    Y = BulletPosition.Y + (float)Math.Sin(BulletDirection) * BulletSpeed * dt,
                };
            }

            // Wait counts down and is clamped at zero.
            if (Wait > 0.0f) {
                Wait -= dt;
            }
            if (Wait < 0.0f) {
                Wait = 0.0f;
            }

            // The script runs once the remaining wait fits inside this frame. The leftover is
            // passed as a fraction of dt, so an action due partway through the frame still runs
            // now.
            if (Wait > dt) {
                return;
            }
            // Keeps running the top of the stack. Run must return false or shrink the stack, or
            // this loop does not end.
            while (Script.Length > 0) {
                if (!Script.Top.Actions.Run(this, dt, Wait / dt)) {
                    return;
                }
            }
        }

        /// <summary>
        /// Resets every per-shot field, including timers, interpolations and the script stack, so
        /// nothing from an earlier activation carries over.
        /// </summary>
        public void Activate(BulletDefinition def, IBullet source, float mu, Vector2? normal) {
            Definition = def;
            Time = 0.0f;
            Wait = 0.0f;
            IsGrazed = false;
            BounceCount = def.BounceCount;
            Color = def.Color;

            BulletDirectionStored = source.BulletDirectionStored;
            BulletSpeedStored = source.BulletSpeedStored;
            BulletPositionStored = source.BulletPositionStored;

            ClearTargetDirection();
            ClearTargetSpeed();
            ClearTargetColor();

            Script.Clear();

            if (normal != null) {
                source.BulletDirectionPrevious = (float)Math.Atan2(normal.Value.Y, normal.Value.X);
            }

            // Direction and speed are evaluated against the source at fraction mu and written back
            // to the source's Previous values as well.
            source.BulletDirectionPrevious = BulletDirectionPrevious = BulletDirection = def.Direction.GetValue(source, BulletProperty.Direction, mu);
            source.BulletSpeedPrevious = BulletSpeedPrevious = BulletSpeed = def.Speed.GetValue(source, BulletProperty.Speed, mu);
            Matrix rot = Matrix.CreateRotationZ(BulletDirection);
            // Spawn point is lerped between the source's old and current position by mu (0 is old,
            // 1 is current). Offset is rotated by the new direction, so (1, 0) points along the
            // shot. Old equals current, so the first frame has no trail.
            BulletPositionOld = BulletPosition = Vector2.Lerp(source.BulletPositionOld, source.BulletPosition, mu) + Vector2.Transform(def.Offset, rot);

            IsEnabled = true;

            // With null or empty Actions the stack stays empty and Update's script loop does
            // nothing.
            if (def.Actions != null && def.Actions.Count > 0) {
                Script.Push(def.Actions, 1);
            }
        }

        public void Deactivate() {
            IsEnabled = false;
        }

        /// <summary>
        /// Obtains the current position of the bullet in world space.
        /// </summary>
        /// <value>The current position.</value>
        public Vector2 BulletPosition {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Obtains the previous position of the bullet in world space.
        /// </summary>
        /// <value>The old position.</value>
        public Vector2 BulletPositionOld { get; set; }

        /// <summary>
        /// Obtains the initial or spawned position of the bullet in world space.
        /// </summary>
        /// <value>The initial position.</value>
        public Vector2 BulletPositionStored { get; set; }

        /// <summary>
        /// Gets or sets the bullet direction.
        /// </summary>
        /// <value>The bullet direction.</value>
        public float BulletDirection {
            get { return direction; }
            set { direction = value; }
        }

        /// <summary>
        /// Gets the bullet direction old.
        /// </summary>
        /// <value>The bullet direction old.</value>
        public float BulletDirectionOld { get; set; }

        /// <summary>
        /// Gets the bullet direction previous.
        /// </summary>
        /// <value>The bullet direction previous.</value>
        public float BulletDirectionPrevious { get; set; }

        /// <summary>
        /// Gets the bullet direction stored.
        /// </summary>
        /// <value>The bullet direction stored.</value>
        public float BulletDirectionStored { get; set; }

        /// <summary>
        /// Gets or sets the bullet speed.
        /// </summary>
        /// <value>The bullet speed.</value>
        public float BulletSpeed {
            get { return speed; }
            set { speed = value; }
        }

        /// <summary>
        /// Gets the speed of the bullet old.
        /// </summary>
        /// <value>The speed of the bullet old.</value>
        public float BulletSpeedOld { get; set; }

        /// <summary>
        /// Gets the speed of the bullet previous.
        /// </summary>
        /// <value>The speed of the bullet previous.</value>
        public float BulletSpeedPrevious { get; set; }

        /// <summary>
        /// Gets the speed of the bullet stored.
        /// </summary>
        /// <value>The speed of the bullet stored.</value>
        public float BulletSpeedStored { get; set; }

        /// <summary>
        /// Turns the bullet into a dead bullet. It stops script and interpolation, and jumps Time
        /// into the fade window, so it fades and is disabled after 0.5 seconds of further time.
        /// </summary>
        public void Kill() {
            ClearTargetColor();
            ClearTargetDirection();
            ClearTargetSpeed();
            Script.Clear();
            Time = MaxTime - FadeTime;
            Wait = 0.0f;
            Definition = BulletManager.DeadBullet;
            Color = Definition.Color;

            // Heads for BulletManager.TargetPosition at a speed of 2 over the squared distance.
            // Distance 2 gives 0.5 and distance 0.5 gives 8. At zero distance the float division
            // gives infinity and Atan2(0, 0) gives direction 0.
            Vector2 dir = BulletManager.TargetPosition(this) - position;
            BulletDirection = (float)Math.Atan2(dir.Y, dir.X);
            BulletSpeed = 2.0f / dir.LengthSquared();
        }

    }
}
