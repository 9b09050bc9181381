/*
 * Base for pieces attached to an entity and a layer, carrying active, visible and depth settings
 * and virtual hooks for add, remove, update and draw. Entity and Layer can be set only from inside
 * the assembly and are never serialized. Cloning copies the settings onto an instance that the
 * caller or a subclass supplies.
 */
using System;
using Microsoft.Xna.Framework.Content;

namespace IxteTia.Escapement.Components
{
	public abstract class Component
	{
		[ContentSerializerIgnore]
		public Entity Entity { get; internal set; }
		[ContentSerializer(Optional = true)]
		public bool IsActive { get; set; }
		[ContentSerializer(Optional = true)]
		public bool IsVisible { get; set; }
		[ContentSerializerIgnore]
		public ComponentLayer Layer { get; internal set; }
		[ContentSerializer(Optional = true)]
		public int Depth { get; set; }

		#region Constructors

		/// <summary>
		/// A plain component starts active but not visible.
		/// </summary>
		public Component()
			: this(true, false)
		{ }

		public Component(bool active, bool visible)
		{
			IsActive = active;
			IsVisible = visible;
		}

		#endregion
		#region Public Methods

		public virtual void Added()
		{ }

		public virtual void Removed()
		{ }

		public virtual void Update()
		{ }

		public virtual void Draw()
		{ }

		/// <summary>
		/// Detaches from the layer first and then from the entity; a null link is skipped.
		/// </summary>
		public virtual void RemoveSelf()
		{
			// Remove from the layer.
			if (this.Layer != null)
			{
				this.Layer.Remove(this);
			}
			// Remove from the entity.
			if (this.Entity != null)
			{
				this.Entity.Remove(this);
			}
		}

		/// <summary>
		/// Passes null, which this base version rejects, so the call only succeeds through
		/// overrides that create their own instance when given null.
		/// </summary>
		public Component Clone() { return Clone(null); }

		public virtual Component Clone(Component existingInstance)
		{
			if (existingInstance == null)
			{
				throw new ArgumentNullException("existingInstance");
			}

			// Entity and Layer are not copied, so the clone starts unattached.
			existingInstance.IsActive = IsActive;
			existingInstance.IsVisible = IsVisible;
			existingInstance.Depth = Depth;

			return existingInstance;
		}

		#endregion
	}
}
