/*
 * Player character built on Character. It runs a spawn and shoot state cycle, a fire cooldown,
 * movement scaled by a focus multiplier, a timed immunity window after respawn, and a clamped
 * power value pushed to the HUD. Its bullet collision tells hits from grazes. Update advances the
 * spawn timer, the cooldown and the immunity, while Fire, Move and Respawn reset or consume them.
 * Subclasses react through the empty virtual On hooks.
 */
using Microsoft.Xna.Framework;

using IxteTia.Escapement;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class Player : Character
    {
        public const int PowerMax = 400;
        public const float SpawnDuration = 0.5f;
        public const float HitViewDuration = 0.5f;
        public const float ImmuneDuration = 2.5f;

        protected float spawnTime = 0f;
        protected float hitViewTime = 0f;
        /// <summary>
        /// Starting at ImmuneDuration means the player begins without immunity. Respawn sets this
        /// to 0 to open the window.
        /// </summary>
        protected float immuneTime = ImmuneDuration;
        protected float fireTime = 0f;

        protected float fireRate = 0.1f;
        private float focusMultiplier = 0.23f;
        private float speed = 5f;
        private float grazeRadius = 0.8f;
        /// <summary>
        /// The GrazeRadius setter keeps this in sync, so collision tests can compare squared
        /// distances without a square root.
        /// </summary>
        private float grazeRadiusSquared = 0.8f * 0.8f;

        protected int power;

        protected Vector2 oldMotion = Vector2.Zero;

        public bool IsFocused { get; set; }
        public float FocusMultiplier
        {
            get { return focusMultiplier; }
            set { focusMultiplier = value; }
        }
        public bool ShowGrazeRadius { get; set; }

        public Bomb Bomb { get; protected set; }

        public int Power
        {
            get { return power; }
            set
            {
                // The value is clamped to 0..PowerMax, so setting 450 stores 400. The hook and the
                // HUD update run only when the clamped value changes, so setting 450 while already
                // at 400 does nothing.
                int oldPower = power;

                power = value;

                if (power < 0)
                    power = 0;

                if (power > PowerMax)
                    power = PowerMax;

                if (power != oldPower)
                {
                    OnPowerChanged(oldPower);
                    HudLayer.SetPower(power);
                }
            }
        }

        public float FireRate
        {
            get { return fireRate; }
            set
            {
                // Changing the rate clears the cooldown, so the next Fire call shoots at once.
                fireTime = 0f;
                fireRate = value;
            }
        }

        public float Speed
        {
            get { return speed; }
            set { speed = value; }
        }

        public float GrazeRadius
        {
            get { return grazeRadius; }
            set
            {
                grazeRadius = value;
                grazeRadiusSquared = grazeRadius * grazeRadius;
            }
        }

        public float GrazeRadiusSquared
        {
            get { return grazeRadiusSquared; }
        }

        public float CurrentSpeed
        {
            get
            {
                if (IsFocused)
                    return Speed * FocusMultiplier;

                return Speed;
            }
        }

        public bool IsActive
        {
            get { return State == CharacterState.Idle || State == CharacterState.Shooting; }
        }

        public virtual void OnRespawn() { }
        public virtual void OnGraze() { }
        public virtual void OnFire() { }
        public virtual void OnIdle() { }

        public virtual void OnImmune() { }
        public virtual void OnImmuneComplete() { }

        public virtual void OnPowerChanged(int oldPower) { }

        public override void Update()
        {
            base.Update();

            switch (State)
            {
                case CharacterState.Spawning:
                    spawnTime += this.Scene.Elapsed;
                    if (spawnTime > SpawnDuration)
                        State = CharacterState.Idle;
                    break;

                case CharacterState.Shooting:
                    // The cooldown is decremented later in this method, so the return to Idle
                    // happens on the update after it reaches zero.
                    if (fireTime <= 0f)
                    {
                        fireTime = 0f;

                        State = CharacterState.Idle;
                        OnIdle();
                    }
                    break;

                case CharacterState.Despawning:
                    break;

                case CharacterState.Dying:
                    break;

                case CharacterState.Dead:
                    break;
            }

            if (IsActive)
            {
                // The cooldown ticks only while Idle or Shooting and is clamped at zero, so it
                // stays frozen while spawning or dying.
                if (fireTime > 0f)
                {
                    fireTime -= this.Scene.Elapsed;
                    if (fireTime < 0f)
                        fireTime = 0f;
                }
            }

            if (immuneTime < ImmuneDuration)
            {
                // This uses Timer.Elapsed rather than Scene.Elapsed. OnImmune runs on each update
                // inside the window. OnImmuneComplete runs once, because afterwards the outer
                // check fails.
                immuneTime += Timer.Elapsed;
                if (immuneTime >= ImmuneDuration)
                {
                    OnImmuneComplete();
                }
                else
                {
                    OnImmune();
                }
            }
        }

        public void Fire()
        {
            if (fireTime <= 0f)
            {
                // Fire only proceeds at zero, so the cooldown becomes exactly fireRate. With 0.1
                // that allows at most one shot per 0.1 seconds of scene time.
                fireTime += fireRate;

                if (State == CharacterState.Idle)
                    State = CharacterState.Shooting;

                OnFire();
            }
        }

        public virtual void SetBomb()
        {
            if (Bomb != null)
            {
                Bomb.Set(this.Position);
            }
        }

        public virtual void Move(Vector2 motion)
        {
            if (!IsActive)
            {
                return;
            }

            // Input motion is ignored while a Path drives the player.
            if (Path != null)
                return;

            if (motion != Vector2.Zero)
            {
                // Unfocused speed 5 with motion (1,0) and elapsed 0.02 moves the player 0.1.
                // Focused, the speed becomes 5 × 0.23 = 1.15, so the move is 0.023.
                X += motion.X * CurrentSpeed * this.Scene.Elapsed;
                Y += motion.Y * CurrentSpeed * this.Scene.Elapsed;
            }

            oldMotion = motion;
        }

        public void Respawn()
        {
            immuneTime = 0f;

            State = CharacterState.Spawning;
            spawnTime = 0f;
            fireTime = 0f;

            Position = new Vector2(3f / 2f, 0f);
            OnRespawn();
        }

        public void ClearImmune()
        {
            immuneTime = ImmuneDuration;
        }

        public override Collision CollideWith(Bullet bullet)
        {
            // No hit or graze is possible while no-clipping, immune, or when the bullet is
            // disabled.
            if (NoClip || !bullet.IsEnabled || immuneTime < ImmuneDuration)
            {
                return Collision.None;
            }

            // Measuring to the segment between the bullet's old and new positions catches a bullet
            // that passed through the player between frames.
            float distanceSquared = Geometry.DistanceSquaredOfPointToSegment(Position, bullet.BulletPosition, bullet.BulletPositionOld);
            float distanceSumSquared = (Radius + bullet.Definition.Radius) * (Radius + bullet.Definition.Radius);

            if (distanceSquared < distanceSumSquared)
            {
                // Hit!
                OnDeath();
                return Collision.Hit;
            }
            else
            {
                // Grazing uses the player's graze radius alone, not summed with the bullet radius.
                // It counts only for a bullet whose IsGrazed flag is still false.
                if (!bullet.IsGrazed && distanceSquared < grazeRadiusSquared)
                {
                    OnGraze();
                    return Collision.Graze;
                }
                else
                {
                    return Collision.None;
                }
            }
        }

        public bool CollideWith(Character character)
        {
            float distanceSquared = Vector2.DistanceSquared(Position, character.Position);
            // Two circles overlap when the squared center distance is below the squared radius
            // sum. Exact touching does not count.
            float distanceSumSquared = (Radius + character.Radius) * (Radius + character.Radius);

            if (distanceSquared < distanceSumSquared)
                return true;
            else
                return false;
        }
    }
}
