using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Aeternum {
	#region Enumerations
	/// <summary>
	/// Spawning is 0, so a default CharacterState reads as Spawning and as Pending.
	/// </summary>
	public enum CharacterState {
		// Spawning occurs when the character is still approaching the scene from off-stage.
		Spawning,
		// Is idle when the character has arrived on-stage.
		Idle,
		// Attack indeces only increment in the Active state.
		Active,
		// This is temporary state that suspends the attack index but continues the character's attack.
		Shooting,
		// Despawning characters are moving off stage after having completed an attack.
		Despawning,
		// Dying characters are moving off stage after having been defeated.
		Dying,
		// Dead characters do nothing.	
		Dead,
		// TimedOut characters have their timers expire, which should be treated differntly ingame.
		TimedOut,
		// Invalid characters are not in play (nothing to show, e.g. the player's hitbox).
		Invalid,
		// Pending is the name Character and Enemy test for Spawning.
		Pending = Spawning
	}

	/// <summary>
	/// Result of testing a bullet against a character. Enemy.CollideWith only returns None or Hit.
	/// </summary>
	public enum Collision {
		None,
		Graze,
		Hit
	}
	
	public enum GameDifficulty {
		Normal,
		Hard,
		Demonic,
		Lunatic,
		Golden
	}
	
	public enum GameMode {
		Normal,
		Arcade,
		Progressive,
		Pacifist,
		Slow,
		Fast,
		Practice,
		Tutorial,
		Test
	}
	
	internal delegate void MenuEntryHandler( MenuEntry entry );
	
	internal enum PowerupType {
		None,
		Point,
		Power,
		Bullet,
		Bomb,
		Extend
	}
	
	public enum Stages {
		Stage1,
		Stage2,
		Stage3,
		Stage4,
		Stage5,
		StageTest
	}
	#endregion
}
