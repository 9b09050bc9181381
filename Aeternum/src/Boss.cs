/*
 * Enemy with a larger hit radius whose hit cue changes once health drops to 20% or below, and
 * which skips the base dying animation.
 */
using IxteTia.Escapement.Audio;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum {
	class Boss : Enemy {
		public Boss() {
			Radius = 0.45f;
		}

		public override void SoundOnHit() {
			if (HealthAmount > 0.2f) {
				AudioManager.PlayCue("EnemyHit");
			} else {
				AudioManager.PlayCue("EnemyHit2");
			}
		}

		public override void OnDying() {

		}
	}
}
