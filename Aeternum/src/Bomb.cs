/*
 * Timed area effect that stays active for a fixed span. Set starts it at a position, Update counts
 * elapsed time and deactivates it once past the span, and each subclass decides bullet overlap
 * through Contains.
 */
using IxteTia.Escapement;
using IxteTia.Escapement.Ballistics;

namespace IxteTia.Aeternum
{
	abstract class Bomb : Entity
	{
		public float BombTimer { get; private set; }
		public float BombTimespan { get; private set; }
		public bool IsActive { get; set; }
		public float BombAmount
		{
			// Fraction of the span elapsed, clamped to 0..1; for a 3-second span, 1.5 seconds
			// gives 0.5.
			get { return Microsoft.Xna.Framework.MathHelper.Clamp(this.BombTimer / this.BombTimespan, 0.0f, 1.0f); }
		}
		
		public Bomb(float timespan)
		{
			this.IsActive = false;
			this.BombTimer = 0;
			this.BombTimespan = timespan;
		}
		
		public override void Update()
		{
			base.Update();
			this.BombTimer += Scene.Elapsed;
			if (this.BombTimer > this.BombTimespan)
			{
				this.IsActive = false;
			}
		}
		
		public virtual void Set(Microsoft.Xna.Framework.Vector2 position)
		{
			this.IsActive = true;
			this.Position = position;
			this.BombTimer = 0;
		}
		
		public virtual void Reset()
		{
			this.IsActive = false;
			this.BombTimer = this.BombTimespan;
		}
		
		public abstract bool Contains(Bullet bullet);
	}
}
