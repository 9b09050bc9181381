/*
 * Tracks keyboard and gamepad input for four player slots and answers per-frame questions about
 * whether a button, key or named action is held or has just been pressed. Update must run once per
 * frame before any query, because it moves each slot's current snapshot into the "last" arrays and
 * reads fresh states. The query methods compare the two snapshots: "Pressed" looks only at the
 * current state, "Triggered" needs down now and up last frame. Overloads taking a nullable player
 * either test that one slot or scan slots One to Four and report the first slot that matches.
 * Action queries resolve a name through InputSet, which Initialize must create first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace IxteTia.Escapement.Input {
	public static class InputManager {

		/// <summary>
		/// A thumbstick axis counts as a directional "button" only once it passes beyond plus or
		/// minus this value; for example, Left.Y of 0.5 reads as LeftThumbstickUp, while 0.3 does
		/// not.
		/// </summary>
		private const float ThumbstickThreshold = 0.35f;

		/// <summary>
		/// Sizes every state array and the Update loop; slot i is read as (PlayerIndex)i, so
		/// indices 0 to 3 line up with PlayerIndex One to Four.
		/// </summary>
		public const int MaxInputs = 4;

		/// <summary>
		/// Snapshots taken in the latest Update; all query methods read these.
		/// </summary>
		public static readonly KeyboardState[] CurrentKeyboardStates;

		public static readonly GamePadState[] CurrentGamePadStates;

		/// <summary>
		/// Snapshots from the Update before the latest one; before the first Update they hold
		/// default states with nothing pressed, so a key or button held at startup reads as
		/// triggered on the first frame.
		/// </summary>
		public static readonly KeyboardState[] LastKeyboardStates;

		public static readonly GamePadState[] LastGamePadStates;

		/// <summary>
		/// Set to true the first time a slot reports a connected pad; nothing in this class clears
		/// it again.
		/// </summary>
		public static readonly bool[] GamePadWasConnected;

		/// <summary>
		/// Stays null until Initialize runs, so the action queries must not be called before then.
		/// </summary>
		public static InputSet InputSet;

		static InputManager() {
			CurrentKeyboardStates = new KeyboardState[MaxInputs];
			CurrentGamePadStates = new GamePadState[MaxInputs];
			LastKeyboardStates = new KeyboardState[MaxInputs];
			LastGamePadStates = new GamePadState[MaxInputs];
			GamePadWasConnected = new bool[MaxInputs];
		}

		public static void Initialize() {
			InputSet = new InputSet();
			InputSet.Reset();
		}

		public static void Update(GameTime gameTime) {

			for (int i = 0; i < MaxInputs; i++) {

				// Copying before reading is what makes triggered checks work: if the new state
				// overwrote Current first, Last would equal Current and nothing would ever
				// register as newly pressed.
				LastKeyboardStates[i] = CurrentKeyboardStates[i];
				LastGamePadStates[i] = CurrentGamePadStates[i];

				// Every slot is filled from the same Keyboard.GetState call pattern, so all four
				// keyboard slots hold the same keyboard rather than one keyboard per player.
				CurrentKeyboardStates[i] = Keyboard.GetState();
				CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);

				//track gamepads that were connected at least once
				if (CurrentGamePadStates[i].IsConnected)
					GamePadWasConnected[i] = true;

			}

		}

		/// <summary>
		/// Rejects disconnected pads and both guitar pad types; every button and stick query below
		/// returns false or zero for a slot that fails this test, while key queries skip it
		/// entirely.
		/// </summary>
		public static bool IsAcceptablePad(PlayerIndex playerIndex) {
			return CurrentGamePadStates[(int)playerIndex].IsConnected
				&& GamePad.GetCapabilities(playerIndex).GamePadType != GamePadType.Guitar
				&& GamePad.GetCapabilities(playerIndex).GamePadType != GamePadType.AlternateGuitar;
		}

		/// <summary>
		/// Checks Start, then A, then Enter, then Space, stopping at the first hit; a scan with no
		/// player fixed reports the first slot that matches, so a keyboard key normally comes back
		/// as PlayerIndex.One since every keyboard slot shares the same keyboard.
		/// </summary>
		public static bool PollForControllingPlayer(out PlayerIndex playerIndex) {
			return IsButtonTriggered(Buttons.Start, null, out playerIndex) || IsButtonTriggered(Buttons.A, null, out playerIndex) || IsKeyTriggered(Keys.Enter, null, out playerIndex) || IsKeyTriggered(Keys.Space, null, out playerIndex);
		}

		/// <summary>
		/// Returns Vector2.Zero for an unacceptable pad, so callers can apply the result directly
		/// without a connection check.
		/// </summary>
		public static Vector2 LeftStick(PlayerIndex controllingPlayer) {
			return IsAcceptablePad(controllingPlayer) ? CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Left : Vector2.Zero;
		}

		public static Vector2 RightStick(PlayerIndex controllingPlayer) {
			return IsAcceptablePad(controllingPlayer) ? CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Right : Vector2.Zero;
		}

		public static bool IsButtonPressed(Buttons button, PlayerIndex controllingPlayer) {
			if (!IsAcceptablePad(controllingPlayer))
				return false;

			// The eight thumbstick "buttons" are worked out from raw axis values against
			// ThumbstickThreshold rather than from the pad's own button flags; Y is positive for
			// up and X positive for right.
			if (button == Buttons.LeftThumbstickUp)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Left.Y > ThumbstickThreshold;
			if (button == Buttons.LeftThumbstickRight)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Left.X > ThumbstickThreshold;
			if (button == Buttons.LeftThumbstickDown)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Left.Y < -ThumbstickThreshold;
			if (button == Buttons.LeftThumbstickLeft)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Left.X < -ThumbstickThreshold;
			if (button == Buttons.RightThumbstickUp)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Right.Y > ThumbstickThreshold;
			if (button == Buttons.RightThumbstickRight)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Right.X > ThumbstickThreshold;
			if (button == Buttons.RightThumbstickDown)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Right.Y < -ThumbstickThreshold;
			if (button == Buttons.RightThumbstickLeft)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Right.X < -ThumbstickThreshold;

			// Any other button falls through to the pad's own down state.
			return CurrentGamePadStates[(int)controllingPlayer].IsButtonDown(button);
		}

		/// <summary>
		/// With a player given, only that slot is tested and playerIndex echoes it; with null, each
		/// slot is tried through this same overload with a concrete value.
		/// </summary>
		public static bool IsButtonPressed(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
			if (controllingPlayer.HasValue) {
				playerIndex = controllingPlayer.Value;
				var i = (int)playerIndex;
				// This path calls IsButtonDown directly, without the ThumbstickThreshold mapping
				// used by the two-argument overload.
				return IsAcceptablePad(playerIndex) && CurrentGamePadStates[i].IsButtonDown(button);
			} else {
				// The || chain stops at the first slot that returns true, leaving playerIndex on
				// that slot; when none match, each call has still assigned it, so it ends as
				// PlayerIndex.Four.
				return IsButtonPressed(button, PlayerIndex.One, out playerIndex) ||
				IsButtonPressed(button, PlayerIndex.Two, out playerIndex) ||
				IsButtonPressed(button, PlayerIndex.Three, out playerIndex) ||
				IsButtonPressed(button, PlayerIndex.Four, out playerIndex);
			}
		}

		public static bool IsButtonTriggered(Buttons button, PlayerIndex controllingPlayer) {
			if (!IsAcceptablePad(controllingPlayer))
				return false;

			// A thumbstick direction triggers only on the frame it crosses the threshold: for
			// example, Left.Y going from 0.2 last frame to 0.5 now is a trigger, but 0.5 on both
			// frames is not.
			if (button == Buttons.LeftThumbstickUp)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Left.Y > ThumbstickThreshold && LastGamePadStates[(int)controllingPlayer].ThumbSticks.Left.Y <= ThumbstickThreshold;
			if (button == Buttons.LeftThumbstickRight)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Left.X > ThumbstickThreshold && LastGamePadStates[(int)controllingPlayer].ThumbSticks.Left.X <= ThumbstickThreshold;
			if (button == Buttons.LeftThumbstickDown)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Left.Y < -ThumbstickThreshold && LastGamePadStates[(int)controllingPlayer].ThumbSticks.Left.Y >= -ThumbstickThreshold;
			if (button == Buttons.LeftThumbstickLeft)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Left.X < -ThumbstickThreshold && LastGamePadStates[(int)controllingPlayer].ThumbSticks.Left.X >= -ThumbstickThreshold;
			if (button == Buttons.RightThumbstickUp)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Right.Y > ThumbstickThreshold && LastGamePadStates[(int)controllingPlayer].ThumbSticks.Right.Y <= ThumbstickThreshold;
			if (button == Buttons.RightThumbstickRight)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Right.X > ThumbstickThreshold && LastGamePadStates[(int)controllingPlayer].ThumbSticks.Right.X <= ThumbstickThreshold;
			if (button == Buttons.RightThumbstickDown)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Right.Y < -ThumbstickThreshold && LastGamePadStates[(int)controllingPlayer].ThumbSticks.Right.Y >= -ThumbstickThreshold;
			if (button == Buttons.RightThumbstickLeft)
				return CurrentGamePadStates[(int)controllingPlayer].ThumbSticks.Right.X < -ThumbstickThreshold && LastGamePadStates[(int)controllingPlayer].ThumbSticks.Right.X >= -ThumbstickThreshold;

			// Down now and up on the previous snapshot, so holding the button reports true for one
			// frame only.
			return CurrentGamePadStates[(int)controllingPlayer].IsButtonDown(button) && LastGamePadStates[(int)controllingPlayer].IsButtonUp(button);
		}

		public static bool IsButtonTriggered(Buttons button, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
			if (controllingPlayer.HasValue) {
				playerIndex = controllingPlayer.Value;
				var i = (int)playerIndex;
				return IsAcceptablePad(playerIndex) && CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button);
			} else {
				return IsButtonTriggered(button, PlayerIndex.One, out playerIndex) ||
				IsButtonTriggered(button, PlayerIndex.Two, out playerIndex) ||
				IsButtonTriggered(button, PlayerIndex.Three, out playerIndex) ||
				IsButtonTriggered(button, PlayerIndex.Four, out playerIndex);
			}
		}

		/// <summary>
		/// No pad check here: keyboard queries work whether or not a pad is connected for the slot.
		/// </summary>
		public static bool IsKeyPressed(Keys key, PlayerIndex controllingPlayer) {
			return CurrentKeyboardStates[(int)controllingPlayer].IsKeyDown(key);
		}

		public static bool IsKeyPressed(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
			if (controllingPlayer.HasValue) {
				playerIndex = controllingPlayer.Value;
				var i = (int)playerIndex;
				return CurrentKeyboardStates[i].IsKeyDown(key);
			} else {
				return IsKeyPressed(key, PlayerIndex.One, out playerIndex) ||
				IsKeyPressed(key, PlayerIndex.Two, out playerIndex) ||
				IsKeyPressed(key, PlayerIndex.Three, out playerIndex) ||
				IsKeyPressed(key, PlayerIndex.Four, out playerIndex);
			}
		}

		/// <summary>
		/// True only on the first frame the key is down, by the same current-versus-last rule used
		/// for buttons.
		/// </summary>
		public static bool IsKeyTriggered(Keys key, PlayerIndex controllingPlayer) {
			return CurrentKeyboardStates[(int)controllingPlayer].IsKeyDown(key) && LastKeyboardStates[(int)controllingPlayer].IsKeyUp(key);
		}

		public static bool IsKeyTriggered(Keys key, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
			if (controllingPlayer.HasValue) {
				playerIndex = controllingPlayer.Value;
				var i = (int)playerIndex;
				return CurrentKeyboardStates[i].IsKeyDown(key) && LastKeyboardStates[i].IsKeyUp(key);
			} else {
				return IsKeyTriggered(key, PlayerIndex.One, out playerIndex) ||
				IsKeyTriggered(key, PlayerIndex.Two, out playerIndex) ||
				IsKeyTriggered(key, PlayerIndex.Three, out playerIndex) ||
				IsKeyTriggered(key, PlayerIndex.Four, out playerIndex);
			}
		}

		/// <summary>
		/// Looks up the action twice, first testing its buttons then its keys for this one player,
		/// and returns on the first binding that is held.
		/// </summary>
		public static bool IsActionPressed(string actionName, PlayerIndex controllingPlayer) {
			foreach (var button in InputSet[actionName].Buttons) {
				if (IsButtonPressed(button, controllingPlayer))
					return true;
			}
			foreach (var key in InputSet[actionName].Keys) {
				if (IsKeyPressed(key, controllingPlayer))
					return true;
			}
			return false;
		}

		/// <summary>
		/// A given player is echoed in playerIndex; with null, slots are scanned from One and
		/// playerIndex ends on the first match, or on Four when nothing matches.
		/// </summary>
		public static bool IsActionPressed(string actionName, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
			if (controllingPlayer.HasValue) {
				playerIndex = controllingPlayer.Value;
				return IsActionPressed(actionName, controllingPlayer.Value);
			} else {
				return IsActionPressed(actionName, PlayerIndex.One, out playerIndex) ||
				IsActionPressed(actionName, PlayerIndex.Two, out playerIndex) ||
				IsActionPressed(actionName, PlayerIndex.Three, out playerIndex) ||
				IsActionPressed(actionName, PlayerIndex.Four, out playerIndex);
			}
		}

		/// <summary>
		/// Same order as IsActionPressed, but each binding must have gone from up to down between
		/// the last two Updates.
		/// </summary>
		public static bool IsActionTriggered(string actionName, PlayerIndex controllingPlayer) {
			foreach (var button in InputSet[actionName].Buttons) {
				if (IsButtonTriggered(button, controllingPlayer))
					return true;
			}
			foreach (var key in InputSet[actionName].Keys) {
				if (IsKeyTriggered(key, controllingPlayer))
					return true;
			}
			return false;
		}

		/// <summary>
		/// Same slot-scanning rule as the nullable IsActionPressed overload.
		/// </summary>
		public static bool IsActionTriggered(string actionName, PlayerIndex? controllingPlayer, out PlayerIndex playerIndex) {
			if (controllingPlayer.HasValue) {
				playerIndex = controllingPlayer.Value;
				return IsActionTriggered(actionName, controllingPlayer.Value);
			} else {
				return IsActionTriggered(actionName, PlayerIndex.One, out playerIndex) ||
				IsActionTriggered(actionName, PlayerIndex.Two, out playerIndex) ||
				IsActionTriggered(actionName, PlayerIndex.Three, out playerIndex) ||
				IsActionTriggered(actionName, PlayerIndex.Four, out playerIndex);
			}
		}

	}

}
