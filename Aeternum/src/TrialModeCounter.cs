using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// Used instead of Guide when the game is started as a trial: asks Guide once a second and keeps its answer,
    /// so the trial stays in force for as long as Guide says trial.
    /// </summary>
    class TrialModeCounter : GameComponent
    {
        const float CheckInterval = 1.0f;

        float timer;
        /// <summary>
        /// Starts as true, so the game counts as a trial until the first check, up to one second
        /// in.
        /// </summary>
        bool isTrialMode = true;

        public bool IsTrialMode
        {
            get { return isTrialMode; }
        }

        public TrialModeCounter(Game game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            timer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (timer >= CheckInterval)
            {
                // The timer is reset to zero rather than reduced by the interval, so leftover time
                // is dropped and checks come at least a second apart.
                timer = 0;
                isTrialMode = Guide.IsTrialMode;
            }

            base.Update(gameTime);
        }
    }
}
