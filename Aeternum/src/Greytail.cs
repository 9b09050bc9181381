/*
 * Boss that carries an animated sprite, a slowly spinning compass-rose overlay and a gun, and
 * auto-fires a chosen bullet at a fixed rate. Update sometimes swaps idle for a blink. It then
 * spends the frame's elapsed time on as many shots as fit, giving each shot its offset within the
 * frame. A null bullet or a cleared flag stops firing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Ballistics;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
	class Greytail : Boss
	{
		public AnimatedSprite Sprite
		{
			get { return this.sprite; }
		}
		
		AnimatedSprite sprite;
		Sprite rose;
		
		BulletDefinition gunBullet;
		float gunFireTimer;
		float gunFireRate;
		bool isGunAutoFireEnabled;
		BulletComponent gun;
		float blinkTime = 3;

		public Greytail()
		{
			this.sprite = AeternumGame.GlobalContent.Load<AnimatedSprite>(@"Sprites\Greytail").Clone(null) as AnimatedSprite;
			this.rose = new Sprite(AeternumGame.GlobalContent.Load<Texture2D>(@"Textures\Backgrounds\compass-rose"), new Vector2(256));
			this.gun = new BulletComponent();
			this.gun.Offset = Global.PixelsToMeters(-35, -4);
		}

		public override void Added()
		{
			base.Added();
			this.Add(this.gun);
			this.Add(this.rose);
			this.Add(this.sprite);
			
			this.Add(new Interpolator(14.0f, InterpolatorMode.Repeat, delegate (Interpolator i)
			                          {
			                          	this.rose.Rotation = MathHelper.TwoPi * i.Value;
			                          }));
			((GameplayScene)this.Scene).OverlayLayer.Add(this.rose);
			this.Scene.MainLayer.Add(this.sprite);
		}
		
		public override void Update()
		{
			base.Update();
			this.blinkTime -= this.Scene.Elapsed;
			// A blink starts only at an animation cycle boundary after the countdown ends; the
			// next wait is drawn between 2 and 6 seconds.
			if (this.sprite.JustCycled && this.blinkTime <= 0)
			{
				this.blinkTime = RandomUtil.NextFloat(2, 6);
				if (this.sprite.CurrentAnimation.Name == "Idle")
				{
					this.sprite.Play("Idle-Blink");
				}
			}
			
			if (this.isGunAutoFireEnabled && this.gunBullet != null)
			{
				float timer = this.gunFireTimer + this.Scene.Elapsed;
				// shotTime starts at minus the carried time so each shot's offset counts from this
				// frame's start; with rate 0.1, carry 0.05 and elapsed 0.1, timer 0.15 yields one
				// shot at 0.05 (mu 0.5), leaving 0.05.
				float shotTime = -this.gunFireTimer;
				while (timer > this.gunFireRate)
				{
					shotTime += this.gunFireRate;
					timer -= this.gunFireRate;
					float mu = shotTime / this.Scene.Elapsed;
					this.Sprite.Play("Fire");
					this.Sprite.Reset();
					BulletManager.Fire(this.gunBullet, this.gun, mu);
				}
				this.gunFireTimer = timer;
			}
		}
		
		public void SetGunAutoFire(float rate, BulletDefinition newBullet, bool enabled, bool immediate = false)
		{
			this.gunBullet = newBullet;
			this.gunFireRate = rate;
			// A non-positive rate is raised to 0.001 so the firing loop in Update always ends.
			if (this.gunFireRate <= 0) this.gunFireRate = 0.001f;
			if (immediate)
			{
				// Priming the timer with a full period makes the first shot fire on the next
				// update.
				this.gunFireTimer = this.gunFireRate;
			}
			else
			{
				this.gunFireTimer = 0;
			}
			this.isGunAutoFireEnabled = enabled;
		}
		
		public void PlayGunAutoFire()
		{
			this.isGunAutoFireEnabled = true;
		}
		
		public void PlayGunAutoFire(bool restart)
		{
			this.isGunAutoFireEnabled = true;
			if (restart)
			{
				this.gunFireTimer = this.gunFireRate;
			}
		}
		
		public void PauseGunAutoFire()
		{
			this.Sprite.Play("Idle");
			this.isGunAutoFireEnabled = false;
		}
		
		public void ClearGunAutoFire()
		{
			this.Sprite.Play("Idle");
			this.isGunAutoFireEnabled = false;
			this.gunBullet = null;
		}
	}
}
