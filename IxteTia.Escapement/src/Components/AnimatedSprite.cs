using System;
using IxteTia.Escapement.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace IxteTia.Escapement.Components
{
    /// <summary>
    /// Simple image easy animation component.    
    /// </summary>
    public class AnimatedSprite : Sprite
    {
        #region Public Variables

        private string defaultAnimation = String.Empty;
        /// <summary>
        /// Default animation that is passed when the game is started 
        /// </summary>
        public string DefaultAnimation
        {
            get { return defaultAnimation; }
            set { defaultAnimation = value; }
        }

        private bool autoplay;
        /// <summary>
        /// Flag to autostart playing the default animation when added
        /// </summary>
        [ContentSerializer(Optional=true)]
        public bool Autoplay
        {
            get { return autoplay; }
            set { autoplay = value; }
        }

        /// <summary>
        /// Readonly state of this animation, set by running the animation or calling .Stop()
        /// </summary>
        public bool IsPlaybackComplete
        {
            // True with no chain, or when a non-looping chain has reached its last frame. Looping
            // chains never complete. The last frame counts as complete as soon as it is set.
            get { return currentAnimation == null || (!currentAnimation.IsLoop && currentFrameIndex >= currentAnimation.Frames.Count - 1); }
        }
        #endregion

        #region Private Variables

        private AnimatedSpriteChainList animations;
        /// <summary>
        /// The list of animations in this sprite
        /// </summary>
        [ContentSerializer(FlattenContent=true, CollectionItemName = "Animation")]
        public AnimatedSpriteChainList Animations
        {
            get { return animations; }
            set { animations = value; }
        }

        private AnimatedSpriteChain currentAnimation;
        /// <summary>
        /// The current running animation
        /// </summary>
        [ContentSerializerIgnore]
        public AnimatedSpriteChain CurrentAnimation
        {
            get { return currentAnimation; }
            internal set { currentAnimation = value; }
        }
        
        float frameTime;
        int currentFrameIndex;

        #endregion
        #region Constructor

        /// <summary>
        /// blank constructor
        /// </summary>
        public AnimatedSprite()
            : base(true, true)
        {
            // Set our renderer to point sampler state
            SamplerState = SamplerState.PointClamp;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="texture"></param>
        public AnimatedSprite(Texture2D texture)
            : base(true, true)
        {
            // Set our texture and source rectangle normal way
            TextureAssetName = texture.Name;
            Texture = texture;

            // Set our renderer to point sampler state
            SamplerState = SamplerState.PointClamp;
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Will auto start the animation if set to
        /// </summary>
        public override void Added()
        {
            // Starts at a random frame and time rather than frame 0, so sprites added together do
            // not show the same frame.
            if (Autoplay)
                PlayRandomStart(DefaultAnimation);

        }

        /// <summary>
        /// Starts Playback of an animation chain, does nothing if the chain is already playing
        /// </summary>
        /// <param name="animationName">Name of Chain</param>
        public void Play(string animationName)
        {
            Play(animations[animationName]);
        }

        /// <summary>
        /// Starts playback of an animation chain, does nothing if the chain is already playing
        /// </summary>
        /// <param name="animation">Chain Reference</param>
        public void Play(AnimatedSpriteChain animation)
        {
            // Reference check: playing the running chain again does not restart it. Call Reset for
            // that.
            if (animation == currentAnimation)
                return;

            this.currentAnimation = animation;
            this.Reset();
        }

        /// <summary>
        /// Plays an animation chain from a random frame within the animation
        /// </summary>
        /// <param name="animationName"></param>
        public void PlayRandomStart(string animationName)
        {
            // Unlike Play, this always restarts, even for the running chain. The chain must have
            // at least one frame.
            currentAnimation = animations[animationName];
            frameTime = RandomUtil.NextFloat(0, currentAnimation.FrameLength);
            currentFrameIndex = RandomUtil.NextInt(currentAnimation.Frames.Count);
            SetFrame(currentAnimation.Frames[currentFrameIndex]);
        }

        /// <summary>
        /// Restarts the running animation from frame 0
        /// </summary>
        public void Reset()
        {
            if (currentAnimation != null)
            {
                currentFrameIndex = 0;
                SetFrame(currentAnimation.Frames[0]);
            }
        }

        /// <summary>
        /// Ends current animation and prevents it from looping
        /// </summary>
        public void Stop()
        {
            // The last frame set stays on screen, and IsPlaybackComplete becomes true.
            currentAnimation = null;
        }

        private void SetFrame( AnimatedSpriteFrame frame)
        {
            SourceRectangle = frame.Coords;
            Origin = frame.Origin;
            // XOR with the sprite-wide flip, so a flipped frame on a flipped sprite draws
            // unflipped.
            FlipHorizontal = frame.FlipHorizontal ^ SpriteFlipHorizontal;
            FlipVertical = frame.FlipVertical ^ SpriteFlipVertical;
        }

        public override void Update()
        {            
            if (currentAnimation == null)
                return;

            // Cleared every update, so each flag is true for one update only.
            JustChangedFrame = false;
            JustCycled = false;

            if (IsPlaybackComplete)
            {
                // NextAnimation starts on the update after a non-looping chain reaches its last
                // frame. An empty name leaves the sprite holding that frame.
                if(!currentAnimation.IsLoop && !String.IsNullOrEmpty(currentAnimation.NextAnimation))
                        Play(currentAnimation.NextAnimation);
                return;
            }

            // Update the timer perhaps load the next frame
            frameTime += this.Entity.Scene.Elapsed;
            if (frameTime >= currentAnimation.FrameLength)
            {
                JustChangedFrame = true;
                // Either advance frame or start over if looping, end playback otherwise
                if (currentFrameIndex + 1 >= currentAnimation.Frames.Count)
                {
                    JustCycled = true;
                }
                // Only looping chains wrap to 0 here, because non-looping ones return above once
                // on their last frame. So JustCycled is only ever set for loops.
                currentFrameIndex = (currentFrameIndex + 1) % currentAnimation.Frames.Count;
                SetFrame(currentAnimation.Frames[currentFrameIndex]);
                // Subtracting keeps the leftover time. For example, FrameLength 0.1 and frameTime
                // 0.13 advances one frame and carries 0.03. At most one frame advances per update.
                frameTime -= currentAnimation.FrameLength;
            }
        }

        /// <summary>
        /// The current chain, frame index and timer are not copied, so the clone holds no playback
        /// position.
        /// </summary>
        public override Component Clone(Component existingInstance)
        {
            AnimatedSprite clonedComponent

                = (existingInstance as AnimatedSprite)
                    ?? new AnimatedSprite();

            base.Clone(clonedComponent);

            clonedComponent.DefaultAnimation = DefaultAnimation;
            clonedComponent.Autoplay = Autoplay;
            clonedComponent.Animations = Animations;

            clonedComponent.SpriteFlipHorizontal = SpriteFlipHorizontal;
            clonedComponent.SpriteFlipVertical = SpriteFlipVertical;

            return clonedComponent;
        }
        #endregion

        public bool JustChangedFrame
        {
            get;
            private set;
        }

        public bool JustCycled
        {
            get;
            private set;
        }

        [ContentSerializerIgnore]
        public bool SpriteFlipHorizontal;

        [ContentSerializerIgnore]
        public bool SpriteFlipVertical;
    }

}
