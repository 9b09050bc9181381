/*
 * Boss that owns its own animated sprite, attaches it to itself and the scene's main layer when
 * added, and switches between channel and idle animations. Update now and then swaps Idle for a
 * blink at the end of a cycle.
 */
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum {
	class Jeanette : Boss {
		AnimatedSprite
			sprite;

		float
			blinkTime = 3f;

		public AnimatedSprite Sprite
		{
			get { return this.sprite; }
		}

		public Jeanette() : base() {
			// Cloning gives each instance separate playback state instead of sharing the loaded
			// sprite.
			this.sprite = AeternumGame.GlobalContent.Load<AnimatedSprite>(@"Sprites\Jeanette").Clone(null) as AnimatedSprite;
		}

		public override void Added() {
			base.Added();

			this.Add(this.sprite);
			this.Scene.MainLayer.Add(this.sprite);
		}

		public void Cast() {
			this.sprite.Play("Channel");
		}

		public void Idle() {
			this.sprite.Play("Idle");
		}

		public override void Update() {
			base.Update();

			this.blinkTime -= this.Scene.Elapsed;
			if (this.sprite.JustCycled && this.blinkTime <= 0) {
				// The next blink comes 2 to 7 seconds later, and only at a cycle end.
				this.blinkTime = RandomUtil.NextFloat(2f, 7f);
				if (this.sprite.CurrentAnimation.Name == "Idle") {
					this.sprite.Play("Idle-Blink");
				}
			}
		}
	}
}
