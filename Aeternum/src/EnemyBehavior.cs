using IxteTia.Escapement.Scripting;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// A command driving one enemy; it stops when the enemy is removed
    /// </summary>
    abstract class EnemyBehavior : Command
    {
        protected Enemy enemy;

        protected EnemyBehavior(Enemy enemy)
        {
            this.enemy = enemy;
            this.enemy.NotifyRemoved += OnNotifyRemoved;
        }

        public override void Dispose()
        {
            // Unsubscribes the handler added in the constructor, so the enemy no longer references
            // this command.
            enemy.NotifyRemoved -= OnNotifyRemoved;
        }
    }
}
