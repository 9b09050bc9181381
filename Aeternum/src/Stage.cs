using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using IxteTia.Escapement;
using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
	/// <summary>
	/// Represents a stage or level
	/// </summary>
	abstract class Stage
	{
		protected ContentManager content;

		/// <summary>
		/// The script the stage will execute
		/// </summary>
		public abstract System.Collections.Generic.IEnumerator<IInstruction> Script();
		public bool ShowPlayer = true;

		/// <summary>
		/// Initialses a new instance of Stage
		/// </summary>
		public Stage()
		{
			// Each stage owns its own ContentManager, so Unload releases only this stage's assets.
			// Engine.Instance must exist first.
			content = new ContentManager(Engine.Instance.Services, "Content");
		}

		/// <summary>
		/// Releases all resources used by the stage
		/// </summary>
		public virtual void Unload()
		{
			if (content != null)
			{
				content.Unload();
				content.Dispose();
				// Clearing the field makes later Unload calls do nothing.
				content = null;
			}
		}

		protected void SetScroll(Entity entity, Vector2 rate)
		{
			// Every ScrollingSprite on the entity gets the rate; an entity with none is left
			// unchanged.
			foreach (var layer in entity.GetAll<IxteTia.Escapement.Components.ScrollingSprite>())
			{
				layer.SetScroll(rate);
			}
		}

		protected void SetScroll(Entity entity, Vector2 rate, float time, IxteTia.Escapement.Utility.Ease ease)
		{
			foreach (var layer in entity.GetAll<IxteTia.Escapement.Components.ScrollingSprite>())
			{
				layer.SetScroll(rate, time, ease);
			}
		}

		/// <summary>
		/// Handles a stage's input. Should be overriden with care.
		/// </summary>
		public virtual void HandleInput() { }
	}
}
