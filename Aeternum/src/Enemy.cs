/*
 * Adds health, hit flashing and a timed spawn, death and despawn life cycle to Character. A bullet
 * hits when the segment it swept since last frame passes within the combined radii, which lowers
 * health and then either plays a hit sound or starts dying through Kill. One timer, spawnTimer,
 * counts up while Pending and down while Dying or Despawning, and reaching either end moves the
 * state to Active or Dead. hitTimer is set on each hit and decays every frame to fade the hit
 * tint.
 */
using System;
using Microsoft.Xna.Framework;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Scripting;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum {
	class Enemy : Character {
		public static readonly Color
			HitColor = new Color(217, 182, 239);

		public const float
			DeadZoneRadius = 0.35f;

		float
			spawnDuration = 1.0f,
			deathDuration = 0.25f,
			hitRate = 0.3f;

		int
			health, maxHealth;

		float
			spawnTimer,
			hitTimer;

		public bool IsAutofireEnabled {
			get;
			set;
		}

		public int Health {
			get { return health; }
			set
			{
				// Clamped to zero through maxHealth, so set MaxHealth first or the value is cut to
				// the old maximum.
				health = value < 0 ? 0 : (value > maxHealth) ? maxHealth : value;
			}
		}

		public int MaxHealth {
			get { return this.maxHealth; }
			set
			{
				if (value < 0) {
					throw new ArgumentOutOfRangeException("health");
				}

				this.maxHealth = value;

				if (this.health > this.maxHealth) {
					this.health = this.maxHealth;
				}
			}
		}

		public void SetHealth(int newHealth)
		{
			// Sets both values directly, without the clamping or negative check of the properties.
			this.maxHealth = this.health = newHealth;
		}

		public float HealthAmount {
			get { return (float)health / maxHealth; }
		}

		public float SpawnDuration {
			get { return spawnDuration; }
			// The 0.1 floor keeps SpawnAmount from dividing by zero.
			set { spawnDuration = Math.Max(0.1f, value); }
		}

		public float DeathDuration {
			get { return deathDuration; }
			set { deathDuration = Math.Max(0f, value); }
		}

		public float SpawnAmount  {
			get { return spawnTimer / spawnDuration; }
		}

		public float DeathAmount  {
			get { return spawnTimer / deathDuration; }
		}

		public bool IsPhaseComplete
		{
			get { return this.State == CharacterState.Dead || this.State == CharacterState.TimedOut; }
		}

		public BulletDefinition RevengeBullet {
			get;
			set;
		}

		public override Collision CollideWith(Bullet bullet) {
			if (NoClip || !bullet.IsEnabled) return Collision.None;

			// Testing against the swept segment catches fast bullets that would skip past the
			// radius between frames.
			float distSqr = Geometry.DistanceSquaredOfPointToSegment(Position,
			                                                         bullet.BulletPosition, bullet.BulletPositionOld);

			// For example, a 0.45 boss and a 0.05 bullet give a sum of 0.5 and sumSqr 0.25.
			float sumSqr = (Radius + bullet.Definition.Radius) * (Radius + bullet.Definition.Radius);
			if (distSqr < sumSqr) {
				OnHit(bullet);
				return Collision.Hit;
			}
			return Collision.None;
		}

		public override void OnHit(Bullet bullet) {
			hitTimer = hitRate;
			Health -= bullet.Definition.Damage;
			// Health is clamped at zero, so this is true exactly when health reaches zero.
			if (Health <= 0) {
				SoundOnDeath();
				Kill();
			} else {
				SoundOnHit();
			}
		}

		public virtual void OnSpawning() {

		}

		public virtual void OnSpawned() {

		}

		public virtual void OnDying() {
			// spawnTimer runs down from DeathDuration, so the ratio falls from 1 to 0 while dying
			// and the color moves toward transparent red.
			Rotation = -Easing.Transform(Ease.CircularEaseInOut, spawnTimer / DeathDuration) * MathHelper.Pi;
			Color = Color.Lerp(new Color(1f, 0f, 0f, 0f), Color.White, spawnTimer / this.DeathDuration);
		}

		public override void OnDeath() {
			// Raises NotifyRemoved before this class's own cleanup.
			base.OnDeath();
			Color = Color.White;
			ClearAutoFire();

			if (RevengeBullet != null) {
				BulletManager.Fire(RevengeBullet, this);
			}
		}

		public virtual void SoundOnHit() {
			AudioManager.PlayCue("EnemyHit");
		}

		public virtual void SoundOnDeath() {
			AudioManager.PlayCue("EnemyDeath");
		}

		public override void Update() {
			base.Update();

			if (this.State == CharacterState.Pending) {
				spawnTimer += Scene.Elapsed;
				if (spawnTimer < spawnDuration) {
					OnSpawning();
				} else {
					// Clamped so SpawnAmount reads exactly 1 once active.
					spawnTimer = spawnDuration;
					State = CharacterState.Active;
					OnSpawned();
				}
			} else if (State == CharacterState.Dying) {
				spawnTimer -= Scene.Elapsed;
				if (spawnTimer > 0) {
					OnDying();
				} else {
					this.spawnTimer = 0;
					State = CharacterState.Dead;
				}
			} else if (State == CharacterState.Despawning) {
				spawnTimer -= Scene.Elapsed;
				if (spawnTimer > 0) {
					// Counts down from wherever spawnTimer was, so a fully spawned enemy fades
					// from full brightness.
					Color = Color.White * Easing.Transform(Ease.QuartEaseOut, SpawnAmount);
				} else {
					this.spawnTimer = 0;
					State = CharacterState.Dead;
				}
			} else if (State == CharacterState.Active) {
				// Right after a hit hitTimer equals hitRate, giving full HitColor; decaying at
				// twice real time it is back to white after 0.15 seconds.
				Color = Color.Lerp(Color.White, HitColor, hitTimer / hitRate);
			}

			hitTimer -= Scene.Elapsed * 2;
			if (hitTimer < 0) {
				hitTimer = 0;
			}
		}

		public void Spawn() {
			this.State = CharacterState.Spawning;
			this.spawnTimer = 0;
		}

		public void Despawn() {
			this.State = CharacterState.Despawning;
		}

		public void Kill() {
			// The guard makes a hit during the death animation leave the timer and OnDeath alone.
			if (this.State != CharacterState.Dying) {
				this.spawnTimer = this.deathDuration;
				this.State = CharacterState.Dying;
				this.OnDeath();
			}
		}

		public void Destroy() {
			// Goes straight to Dead, with no death animation, OnDeath call or revenge bullet.
			if (this.State != CharacterState.Dead) {
				// We're removed!
				this.ClearAutoFire();
				this.State = CharacterState.Dead;
			}
		}
	}
}
