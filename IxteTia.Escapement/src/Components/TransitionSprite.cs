namespace IxteTia.Escapement.Components {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using IxteTia.Escapement.Rendering;

    /// <summary>
    /// TransitionSprites are Graphic entities that can draw a Texture2D region.
    /// </summary>
    public class TransitionSprite : Graphic {

        [ContentSerializerIgnore]
        public Rectangle CurrentSourceRectangle {
            get { return currentSourceRectangle; }
        }

        [ContentSerializerIgnore]
        public Rectangle PreviousSourceRectangle {
            get { return previousSourceRectangle; }
        }

        /// <summary>
        /// Alpha-clamped transition amount, where 0.0 represents full previous, and 1.0 represents full current.
        /// </summary>
        [ContentSerializerIgnore]
        public float Amount {
            get {
                // Reports 1.0 (full current) when no transition is running. For example, timer
                // 0.25 with timespan 0.5 gives 0.5.
                return isTransitioning ? MathHelper.Clamp(timer / timespan, 0.0f, 1.0f) : 1.0f;
            }
        }

        private bool isTransitioning;

        private Rectangle currentSourceRectangle;
        private Rectangle previousSourceRectangle;

        private float timer;
        private float timespan = 1.0f;

        public TransitionSprite()
            : base(true, true) {
            Color = Color.White;
        }

        /// <summary>
        /// Constructor, from an existing Texture2D.
        /// </summary>
        /// <param name="texture">The source Texture2D.</param>
        public TransitionSprite(Texture2D texture)
            : this(texture, Vector2.Zero) {
        }

        public TransitionSprite(Texture2D texture, Vector2 origin) {
            Texture = texture;
            Origin = origin;
        }

        /// <summary>
        /// Immediate switch: previousSourceRectangle is left as it was and no transition runs.
        /// </summary>
        public void Set(Rectangle newRectangle) {
            currentSourceRectangle = newRectangle;
            timer = 0.0f;
            timespan = 1.0f;
            isTransitioning = false;
        }

        public void Set(Rectangle newRectangle, float time) {
            // Current moves to previous before being replaced, so the blend runs from the old
            // region. A time of zero or less still shifts previous but starts no transition.
            previousSourceRectangle = currentSourceRectangle;
            currentSourceRectangle = newRectangle;
            timer = 0.0f;
            timespan = time;
            isTransitioning = time > 0.0f;
        }

        /// <summary>
        /// Update the sprite and any animations it has.
        /// </summary>
        public override void Update() {
            if (isTransitioning && timespan > 0.0f) {
                // Reads Entity.Scene directly, so this needs the sprite to be attached to an
                // entity in a scene while a transition runs.
                timer += Entity.Scene.Elapsed;
                if (timer > timespan) {
                    // Resets to the idle defaults once the time has passed, so Amount returns 1.0
                    // from then on.
                    timer = 0.0f;
                    timespan = 1.0f;
                    isTransitioning = false;
                }
            }
        }

        public override void Draw() {
            Batcher.Draw(this);
        }

        /// <summary>
        /// Clone using ContentTypeReader.
        /// Calls Clone and copies all Graphic-related fields.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy, or <code>null</code> to allocate a new instance.</param>
        /// <returns>The cloned object.</returns>
        public override Component Clone(Component existingInstance) {
            // Reuses existingInstance when it is a TransitionSprite, and otherwise allocates a new
            // one.
            TransitionSprite clone = (existingInstance as TransitionSprite) ?? new TransitionSprite();

            base.Clone(clone);

            clone.previousSourceRectangle = previousSourceRectangle;
            clone.currentSourceRectangle = currentSourceRectangle;
            clone.timer = timer;
            clone.timespan = timespan;
            clone.isTransitioning = isTransitioning;
            return clone;
        }
    }
}
