namespace IxteTia.Escapement.Particles
{
    using System.Collections.Generic;

    /// <summary>
    /// Particle manager.
    /// </summary>
    public sealed class ParticleManager
    {
        /// <summary>
        /// Static pool of particles shared by every emitter. Initialize must run before Dequeue,
        /// Enqueue or Reclaim.
        /// </summary>
        public static bool IsInitialized { get { return instance != null; } }
        /// <summary>
        /// Particles currently out of the pool. This is 0 before Initialize.
        /// </summary>
        public static int Count { get { return instance == null ? 0 : instance.particles.Length - instance.pool.Count; } }

        private static ParticleManager instance;

        private readonly Queue<Particle> pool;
        private readonly Particle[] particles;

        private ParticleManager(int capacity)
        {
            particles = new Particle[capacity];
            pool = new Queue<Particle>(capacity);

            // Every particle is created here and also kept in the array, so Reclaim can find each
            // one again.
            for (int i = 0; i < capacity; i++)
            {
                var particle = new Particle();

                pool.Enqueue(particle);
                particles[i] = particle;
            }
        }

        public static void Initialize(int capacity)
        {
            // A later call builds a new pool and drops the old instance's particles.
            instance = new ParticleManager(capacity);
        }

        /// <summary>
        /// Removes a particle from the manager and returns an empty particle.
        /// </summary>
        /// <returns>An empty particle.</returns>
        public static Particle Dequeue()
        {
            // Queue.Dequeue throws InvalidOperationException once all capacity particles are in
            // use.
            return instance.pool.Dequeue();
        }

        /// <summary>
        /// Adds a particle back into the manager.
        /// </summary>
        /// <param name="particle">The empty particle to return to the pool.</param>
        public static void Enqueue(Particle particle)
        {
            instance.pool.Enqueue(particle);
        }

        /// <summary>
        /// Removes all particles from all emitters and places them back into the inital pool.
        /// </summary>
        public static void Reclaim()
        {
            // Rebuilding from the array rather than appending keeps free particles from being
            // queued twice.
            instance.pool.Clear();

            for (int i = 0; i < instance.particles.Length; i++)
            {
                var particle = instance.particles[i];

                if (particle.Emitter != null)
                {
                    particle.Emitter.Remove(particle);
                }

                instance.pool.Enqueue(particle);
            }
        }
    }
}
