/*
 * Gives enemies and other actors a hit radius, a life-cycle state, optional path following and
 * timed auto-fire, and exposes them to the bullet system through IBullet. Each Update first saves
 * the previous position and direction, then runs the base update, moves the actor along its Path
 * while Pending or Active, and fires any auto-fire shots that fall inside the frame. The state
 * value drives the alive, dead and expired checks. OnDeath raises NotifyRemoved at most once.
 */
using System;
using Microsoft.Xna.Framework;
using IxteTia.Escapement;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Scripting;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum {
	abstract class Character : Entity, IBullet, IScriptable {
		public event EventHandler NotifyRemoved;

		float radius = 0.04f;
		/// <summary>
		/// Must stay equal to radius squared, which the Radius setter keeps true.
		/// </summary>
		float radiusSquared = 0.04f * 0.04f;

		float direction, oldDirection;
		Vector2 oldPosition;

		bool autoFireEnabled, autoFireSuppressible;
		BulletDefinition autoFireBullet;
		float autoFireRate, autoFireTimer;

		CharacterState state;
		Path path;

		public bool NoClip {
			get;
			set;
		}

		public float Radius {
			get { return radius; }
			set
			{
				radius = value;
				radiusSquared = radius * radius;
			}
		}

		public float RadiusSquared {
			get { return radiusSquared; }
		}

		public bool IsAlive
		{
			get { return this.state == CharacterState.Pending || this.state == CharacterState.Active || this.state == CharacterState.Shooting; }
		}

		public bool IsDeadOrDying
		{
			get { return this.state == CharacterState.Dying || this.state == CharacterState.Dead; }
		}

		public bool IsExpired
		{
			get { return this.state == CharacterState.Dying || this.state == CharacterState.Dead || this.state == CharacterState.TimedOut; }
		}

		public float AutoFireRate {
			get { return autoFireRate; }
			set { autoFireRate = value; }
		}

		public Path Path {
			get { return path; }
			set
			{
				path = value;
				if (path != null) {
					// Both the current and the previous position snap to the path start, so no
					// movement from the earlier spot is recorded before the next Update.
					BulletPositionOld = Position = path.Position;
				}
			}
		}

		public CharacterState State {
			get { return state; }
			set
			{
				state = value;
			}
		}

		public Character() {
			this.Scale = new Vector2(2);
		}

		public abstract Collision CollideWith(Bullet bullet);

		public virtual void OnHit(Bullet bullet) {

		}

		public virtual void OnDeath() {
			if (NotifyRemoved != null) {
				NotifyRemoved(this, EventArgs.Empty);
				// Dropping all handlers means later OnDeath calls raise nothing.
				NotifyRemoved = null;
			}
		}

		public override void Removed() {
			this.ClearAutoFire();

			base.Removed();
		}

		public override void Update() {
			// Captured before any movement, so the Old values hold last frame's position and
			// direction.
			this.oldPosition = this.Position;
			this.oldDirection = direction;

			base.Update();

			if (this.State == CharacterState.Pending || this.State == CharacterState.Active) {
				if (path != null) {
					path.Update(this.Scene.Elapsed);
					this.Position = path.Position;
				}
			}

			// Handle auto fire (if necessary)
			if (this.State == CharacterState.Active && autoFireEnabled && autoFireBullet != null && !(autoFireSuppressible && !Session.Player.IsActive)) {
				// autoFireTimer carries time left over from earlier frames, so the rate holds
				// across frame boundaries.
				float scaledTimer = (autoFireTimer + Scene.Elapsed);
				float shotTime = -autoFireTimer;

				while (scaledTimer > autoFireRate) {
					shotTime = (shotTime + autoFireRate);
					scaledTimer -= autoFireRate;

					// mu is the fraction of this frame at which the shot falls; with rate 0.1,
					// carried time 0.05 and elapsed 0.1, scaledTimer is 0.15, the one shot lands
					// at shotTime 0.05, mu is 0.5, and 0.05 carries over.
					float mu = shotTime / Scene.Elapsed;

					BulletManager.Fire(autoFireBullet, this, mu);
				}

				autoFireTimer = scaledTimer;
			}
		}

		public void SetAutoFire(float rate, BulletDefinition bullet, bool start = true, bool immediate = false, bool suppressible = false) {
			autoFireBullet = bullet;
			// The floor keeps the firing loop from spinning forever on a zero or negative rate.
			autoFireRate = MathHelper.Max(0.001f, rate);
			// Starting the timer at the rate makes the first active frame fire at mu 0, provided
			// some time has elapsed.
			autoFireTimer = immediate ? autoFireRate : 0.0f;
			autoFireEnabled = start;
			autoFireSuppressible = suppressible;
		}

		public void PlayAutoFire() {
			// Without a bullet set, resuming does nothing.
			if (autoFireBullet != null) {
				autoFireEnabled = true;
			}
		}

		public void PauseAutoFire() {
			autoFireEnabled = false;
		}

		public void ClearAutoFire() {
			autoFireEnabled = false;
			autoFireBullet = null;
		}

		#region IBullet

		public Vector2 BulletPosition
		{
			get { return Position; }
		}

		public Vector2 BulletPositionOld
		{
			get { return oldPosition; }
			set { oldPosition = value; }
		}

		public Vector2 BulletPositionStored
		{
			get;
			set;
		}

		public float BulletDirection
		{
			get { return direction; }
			set { direction = value; }
		}

		public float BulletDirectionOld
		{
			get { return oldDirection; }
			set { oldDirection = value; }
		}

		public float BulletDirectionPrevious
		{
			get;
			set;
		}

		public float BulletDirectionStored
		{
			get;
			set;
		}

		public float BulletSpeed
		{
			get;
			set;
		}

		public float BulletSpeedOld
		{
			get;
			set;
		}

		public float BulletSpeedPrevious
		{
			get;
			set;
		}

		public float BulletSpeedStored
		{
			get;
			set;
		}

		#endregion
	}
}
