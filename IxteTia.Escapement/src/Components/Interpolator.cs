/*
 * Drives a value from 0 to 1, or from 1 to 0 when reversed, over a set duration, and shapes it
 * with an easing curve. Start resets progress and fires OnStart. Each Update adds the scene's
 * elapsed time to Progress, recomputes Value and fires OnUpdate. When Progress reaches the
 * duration, it fires OnComplete and then acts by Mode: it deactivates, removes itself, restarts in
 * the same direction, or restarts reversed.
 */
namespace IxteTia.Escapement.Components {
    using Microsoft.Xna.Framework;
    using IxteTia.Escapement.Utility;

    public class Interpolator : Component {
        public delegate void InterpolatorCallback(Interpolator interpolator);

        public InterpolatorCallback OnStart;
        public InterpolatorCallback OnUpdate;
        public InterpolatorCallback OnComplete;

        public object Tag { get; set; }

        public InterpolatorMode Mode { get; private set; }

        public float Duration { get; private set; }
        public float Progress { get; private set; }

        public float Value { get; private set; }

        public bool Reverse { get; private set; }
        public Ease Ease { get; private set; }

        /// <summary>
        /// Each shorter constructor fills in the missing arguments with Ease.Linear,
        /// InterpolatorMode.Once, no reverse and no start callback, then chains to the full
        /// constructor.
        /// </summary>
        public Interpolator(float duration, InterpolatorCallback onUpdate) : this(duration, Ease.Linear, InterpolatorMode.Once, false, null, onUpdate, null) {
        }

        public Interpolator(float duration, InterpolatorMode mode, InterpolatorCallback onUpdate)
            : this(duration, Ease.Linear, mode, false, null, onUpdate, null) {
        }

        public Interpolator(float duration, Ease ease, InterpolatorCallback onUpdate) : this(duration, ease, InterpolatorMode.Once, false, null, onUpdate, null) {
        }

        public Interpolator(float duration, InterpolatorCallback onUpdate, InterpolatorCallback onComplete) : this(duration, Ease.Linear, InterpolatorMode.Once, false, null, onUpdate, onComplete) {
        }

        public Interpolator(float duration, Ease ease, InterpolatorCallback onUpdate, InterpolatorCallback onComplete) : this(duration, ease, InterpolatorMode.Once, false, null, onUpdate, onComplete) {
        }

        public Interpolator(float duration, Ease ease, InterpolatorMode mode, InterpolatorCallback onUpdate) : this(duration, ease, mode, false, null, onUpdate, null) {
        }

        public Interpolator(float duration, InterpolatorMode mode, InterpolatorCallback onUpdate, InterpolatorCallback onComplete) : this(duration, Ease.Linear, mode, false, null, onUpdate, onComplete) {
        }

        public Interpolator(float duration, Ease ease, InterpolatorMode mode, InterpolatorCallback onUpdate, InterpolatorCallback onComplete) : this(duration, ease, mode, false, null, onUpdate, onComplete) {
        }

        public Interpolator(float duration, Ease ease, InterpolatorMode mode, bool reverse, InterpolatorCallback onStart, InterpolatorCallback onUpdate, InterpolatorCallback onComplete) {
            Duration = duration;
            Ease = ease;
            Mode = mode;
            Reverse = reverse;
            // Adding a null delegate with += leaves the callback null, so every later invocation
            // is guarded by a null check.
            OnStart += onStart;
            OnUpdate += onUpdate;
            OnComplete += onComplete;
        }

        public void Start(bool reverse) {
            Reverse = reverse;
            Progress = 0;
            // Value is preset to the starting end, 1 for a reversed run and 0 otherwise, so
            // callbacks see it before the first Update.
            Value = reverse ? 1 : 0;
            IsActive = true;

            if (OnStart != null) OnStart(this);
        }

        public void Start(float duration, bool reverse) {
            Duration = duration;
            Start(reverse);
        }

        public override void Update() {
            // Clamping makes Progress land exactly on Duration on the last frame, which lets the
            // equality test below detect completion. With Progress at 1.8, Duration 2 and a 0.5 s
            // frame, Progress becomes 2, not 2.3.
            Progress = MathHelper.Clamp(Progress + Entity.Scene.Elapsed, 0, Duration);
            Value = Progress / Duration;

            // Reversal is applied before easing, so a reversed run yields the ease applied to 1 -
            // t, not 1 minus the eased value.
            if (Reverse) Value = 1 - Value;

            Value = Easing.Transform(Ease, Value);

            if (OnUpdate != null) OnUpdate(this);

            // OnComplete runs before the mode action, so it still sees the final Value. Loop and
            // Bounce then call Start, which resets Progress to 0 and fires OnStart again.
            if (Progress == Duration) {
                if (OnComplete != null) OnComplete(this);

                switch (Mode) {
                    case InterpolatorMode.Persist:
                        IsActive = false;
                        break;
                    case InterpolatorMode.Once:
                        RemoveSelf();
                        break;
                    case InterpolatorMode.Loop:
                        Start(Reverse);
                        break;
                    case InterpolatorMode.Bounce:
                        Start(!Reverse);
                        break;
                }
            }
        }
    }
}
