/*
 * Holds a set of animation chains, with lookup by chain name and a copy that clones every chain.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;

namespace IxteTia.Escapement.Components
{
	public class AnimatedSpriteChainList : List<AnimatedSpriteChain>
	{
		#region Constructors

		public AnimatedSpriteChainList()
		{ }

		public AnimatedSpriteChainList(int capacity)
			: base(capacity)
		{ }

		#endregion
		#region Public Methods

		public AnimatedSpriteChain this[string chainName]
		{
			get
			{
				// Linear search that returns the first chain whose Name matches, so later chains
				// with a duplicate name cannot be reached this way; no match throws
				// KeyNotFoundException instead of returning null.
				for (int i = 0; i < this.Count; i++)
				{
					if (this[i].Name == chainName)
					{
						return this[i];
					}
				}
				throw new KeyNotFoundException("Could not find the animation");
			}
		}

		public AnimatedSpriteChainList DeepCopy()
		{
			AnimatedSpriteChainList clonedList = new AnimatedSpriteChainList();
			foreach (AnimatedSpriteChain animation in this)
			{
				// Each chain is cloned, so the copy gets its own frame lists.
				clonedList.Add(animation.Clone());
			}
			return clonedList;
		}

		#endregion
	}
}
