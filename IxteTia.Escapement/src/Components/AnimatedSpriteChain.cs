/*
 * Describes one named animation as an ordered list of frames with a per-frame duration, a loop
 * flag and the animation to play next. The content serializer fills it, and the loop,
 * next-animation and frame-rate entries are optional. Timing is stored as seconds per frame and is
 * also exposed as frames per second.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using IxteTia.Escapement;
using IxteTia.Escapement.Rendering;

namespace IxteTia.Escapement.Components
{
	public class AnimatedSpriteChain
	{
		#region Variables

		private string name;

		private bool isLoop = true;
		private string nextAnimation = string.Empty;
		/// <summary>
		/// Seconds each frame is shown; the default of 0.1 equals 10 frames per second.
		/// </summary>
		private float frameLength = 0.1f;

		private List<AnimatedSpriteFrame> frames;

		#endregion
		#region Properties

		public string Name { get { return name; } set { name = value; } }

		[ContentSerializer(Optional = true)]
		public bool IsLoop { get { return isLoop; } set { isLoop = value; } }
		[ContentSerializer(Optional = true)]
		public string NextAnimation { get { return nextAnimation; } set { nextAnimation = value; } }
		public float FrameLength { get { return frameLength; } }

		[ContentSerializer(Optional = true)]
		public int FramesPerSecond
		{
			get { return (int)(1.0f / frameLength); }
			// Converts a rate to seconds per frame and floors the result at 0.001 s. For example,
			// setting 2000 gives 0.0005, which is raised to 0.001, so rates above 1000 do not
			// shorten frames any further.
			set { frameLength = Math.Max(1.0f / value, 0.001f); }
		}

		[ContentSerializer(FlattenContent = true, CollectionItemName = "Frame")]
		public List<AnimatedSpriteFrame> Frames { get { return frames; } set { frames = value; } }

		#endregion

		#region Public Methods

		public AnimatedSpriteChain Clone()
		{
			AnimatedSpriteChain clone = new AnimatedSpriteChain();
			clone.name = name;
			clone.isLoop = isLoop;
			clone.nextAnimation = nextAnimation;
			clone.frameLength = frameLength;
			// A new list is built so that adding or removing frames on the clone leaves this
			// chain's list untouched; Frames must be non-null here or Count throws.
			clone.frames = new List<AnimatedSpriteFrame>(frames.Count);

			for (int i = 0; i < frames.Count; i++)
			{
				clone.frames.Add(frames[i]);
			}

			return clone;
		}

		#endregion
	}
}
