/*
 * Provides two input-driven script instructions for a single player: one completes after an action
 * is held for an unbroken duration, the other after the action is triggered once. Both poll
 * InputManager in Update.
 */
using Microsoft.Xna.Framework;
using IxteTia.Escapement.Input;
using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
	//Wait for HOLDING down the button for some seconds
	class WaitForActionHold : IInstruction
	{
		private PlayerIndex playerIndex;
		private string action;
		private float duration;
		private float timer;

		public bool IsComplete
		{
			get { return timer >= duration; }
		}

		public WaitForActionHold(PlayerIndex playerIndex, string action, float time)
		{
			this.playerIndex = playerIndex;
			this.action = action;
			duration = time;
		}

		public void Update(float dt)
		{
			if (InputManager.IsActionPressed(action, playerIndex))
			{
				// Example: at dt = 1/60, 2.5 seconds takes about 150 pressed frames in a row, and
				// any unpressed frame sets the timer back to 0.
				timer += dt;
			}
			else
			{
				timer = 0f;
			}

		}

		public void OnComplete()
		{
			//Do nothing
		}
	}

	//Wait for PRESSING the button once
	class WaitForActionTrigger : IInstruction
	{
		private PlayerIndex playerIndex;
		private string action;
		private bool isComplete;

		public bool IsComplete
		{
			get { return isComplete; }
		}

		public WaitForActionTrigger(PlayerIndex playerIndex, string action)
		{
			this.playerIndex = playerIndex;
			this.action = action;
		}

		public void Update(float dt)
		{
			if (InputManager.IsActionTriggered(action, playerIndex))
			{
				// Latches: later frames never clear it.
				isComplete = true;
			}
		}

		public void OnComplete()
		{
			//Do nothing
		}
	}
}
