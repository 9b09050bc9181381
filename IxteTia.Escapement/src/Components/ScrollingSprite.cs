/*
 * A sprite whose texture offset moves by ScrollRate per second, with wrapping point sampling so
 * the texture repeats as it moves. SetScroll either sets the rate at once or starts a timed, eased
 * change from the current rate toward a target. Update advances that change each frame and then
 * applies the rate, taking time from the owning scene when there is one and from the global Timer
 * otherwise.
 */
namespace IxteTia.Escapement.Components
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using IxteTia.Escapement.Utility;

    public class ScrollingSprite : Sprite
    {
        private float targetRateTimer;
        private float targetRateDuration;
        private Vector2 startRate;
        private Vector2? targetRate = null;
        private Ease targetRateEase = Ease.Linear;

        /// <summary>
        /// Applied when SetScroll is called, not in Update, so changing it later leaves the current
        /// rate and any running change untouched.
        /// </summary>
        public float Multiplier = 1.0f;

        public Vector2 ScrollRate = Vector2.Zero;

        public ScrollingSprite()
            : base(true, true)
        {
            this.SamplerState = SamplerState.PointWrap;
        }

        public ScrollingSprite(Texture2D texture)
            : base(texture, Vector2.Zero, true, true)
        {
            this.SamplerState = SamplerState.PointWrap;
        }

        public ScrollingSprite(Texture2D texture, Vector2 origin)
            : base(texture, origin, true, true)
        {
            this.SamplerState = SamplerState.PointWrap;
        }

        public override void Update()
        {
            if (this.targetRate != null)
            {
                this.targetRateTimer += this.Entity != null && this.Entity.Scene != null ? this.Entity.Scene.Elapsed : Timer.Elapsed;

                if (this.targetRateTimer < this.targetRateDuration)
                {
                    float mu = Easing.Transform(this.targetRateEase, this.targetRateTimer, this.targetRateDuration);

                    this.ScrollRate = Vector2.Lerp(this.startRate, (Vector2)this.targetRate, mu);
                }
                else
                {
                    // Once the timer reaches the duration, the rate snaps to the exact target and
                    // the change ends; a duration of zero or less snaps on the first Update.
                    this.ScrollRate = (Vector2)this.targetRate;
                    this.targetRate = null;
                }
            }

            if (this.Entity != null && this.Entity.Scene != null)
            {
                this.TextureOffset += this.ScrollRate * this.Entity.Scene.Elapsed;
            }
            else
            {
                this.TextureOffset += this.ScrollRate * Timer.Elapsed;
            }
        }

        /// <summary>
        /// Cancels any eased change in progress. Example: a rate of (2, 0) with Multiplier 0.5 sets
        /// ScrollRate to (1, 0).
        /// </summary>
        public void SetScroll(Vector2 rate)
        {
            this.ScrollRate = rate * this.Multiplier;
            this.targetRate = null;
        }

        public void SetScroll(Vector2 targetRate, float time, Ease easing)
        {
            this.targetRateTimer = 0.0f;
            this.targetRateDuration = time;
            this.startRate = this.ScrollRate;
            this.targetRate = targetRate * this.Multiplier;
            this.targetRateEase = easing;
        }
    }
}
