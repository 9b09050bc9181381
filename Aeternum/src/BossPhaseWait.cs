using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// Waits until the boss's phase is complete or the seconds run out; reused like WaitForSeconds: BossWait[boss, 5]
    /// </summary>
    class BossPhaseWait : IInstruction
    {
        Enemy boss;
        float time;

        public bool IsComplete
        {
            // The wait completes on whichever comes first: the phase ending or the time running
            // out.
            get { return boss.IsPhaseComplete || time <= 0; }
        }

        /// <summary>
        /// The indexer overwrites and returns this same instance. One object serves waits in
        /// sequence, never two at once.
        /// </summary>
        public BossPhaseWait this[Enemy boss, float time]
        {
            get
            {
                this.boss = boss;
                this.time = time;
                return this;
            }
        }

        public void Update(float dt)
        {
            time -= dt;
        }

        public void OnComplete()
        {
        }
    }
}
