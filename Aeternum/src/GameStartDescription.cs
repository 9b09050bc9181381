using Microsoft.Xna.Framework;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum {
	/// <summary>
	/// Holds the settings a game starts with. The rank constants rise from 0 to 1.618 and no field
	/// here uses them.
	/// </summary>
	internal class GameStartDescription {

		/// <summary>
		/// Normal Ranking (Recommended for beginners)
		/// </summary>
		public const float NormalRank = 0.0f;
		/// <summary>
		/// Hard Ranking (For those who kinda know how to play)
		/// </summary>
		public const float HardRank = 0.2f;
		/// <summary>
		/// Demonic Ranking (For the experienced)
		/// </summary>
		public const float DemonicRank = 0.5f;
		/// <summary>
		/// Lunatic Ranking (For the boss)
		/// </summary>
		public const float LunaticRank = 1.0f;
		/// <summary>
		/// Golden Ranking (For the master of this game)
		/// </summary>
		public const float GoldenRank = 1.618f;

		public GameMode Mode;
		public Stages StartStage;
		public GameDifficulty Difficulty;
		/// <summary>
		/// The only field with a non-zero default.
		/// </summary>
		public float Speed = 1f;
		/// <summary>
		/// Stays 0 unless the caller sets it.
		/// </summary>
		public int StartLives;
	}
}
