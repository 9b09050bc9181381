/*
 * Keeps a list of live particles taken from ParticleManager. Emit places new particles along the
 * emitter's path between its old and new position, with random speed, scale and rotation. Update
 * ages and moves them, runs the modifiers and hands expired particles back to ParticleManager, and
 * Draw sends all live particles to the batcher in one call. Subclasses set the start offset and
 * direction by overriding GenerateOffsetAndForce. Time left over between emissions is carried in
 * emitTime, so the rate stays even across frames.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement.Rendering;
using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Particles
{
	public abstract class Emitter
	{
		[ContentSerializer(Optional = true)]
		public bool IsEnabled = true;
		public float MaxTime = 5.0f;
		[ContentSerializer(Optional = true)]
		public float EmitRate = 0.2f;		// Seconds.
		public int EmitQuantity = 1;
		[ContentSerializerIgnore]
		public BlendState BlendState = BlendState.AlphaBlend;
		public string TextureAssetName;

		[ContentSerializer(Optional = true)]
		public Vector2? Origin;
		[ContentSerializerIgnore]
		public ParticleEffect ParticleEffect { get; private set; }
		[ContentSerializerIgnore]
		public Texture2D Texture { get; set; }
		public Range Speed;
		[ContentSerializer(Optional = true)]
		public Range Scale = new Range(1.0f);
		[ContentSerializer(Optional = true)]
		public Range Rotation = new Range(0.0f);
		[ContentSerializer(Optional = true)]
		public Range RotationVelocity = new Range(0.0f);
		[ContentSerializer(Optional = true)]
		public Color Color = Color.Transparent;
		[ContentSerializer(Optional = true)]
		public bool FlipHorizontal;
		[ContentSerializer(Optional = true)]
		public bool FlipVertical;
		[ContentSerializer(CollectionItemName = "Modifier")]
		public ModifierCollection Modifiers;

		private System.Collections.Generic.List<Particle> particles = new System.Collections.Generic.List<Particle>(500);
		/// <summary>
		/// Time carried over since the last emission; after each emission pass with a positive rate
		/// it is at most EmitRate.
		/// </summary>
		private float emitTime;

		public bool Update(ParticleEffect effect)
		{
			// Return immediately if nothing to do.
			if (particles.Count == 0)
			{
				// True tells the caller this emitter has no live particles; false is returned
				// whenever particles existed at the start, even if all of them expired in this
				// pass.
				return true;
			}

			float elapsed = effect.Entity.Scene.Elapsed;

			// Update each particle.
			for (int i = particles.Count - 1; i >= 0; i--)
			{
				// Iterating from the end lets RemoveAt drop an expired particle without skipping
				// the one after it.
				Particle particle = particles[i];

				// Age the particle.
				particle.Time += elapsed;
				if (particle.Time > MaxTime)
				{
					// Destroy the particle.
					particle.Emitter = null;
					// The expired particle is detached and queued back to ParticleManager, where
					// later Emit calls can dequeue it.
					ParticleManager.Enqueue(particle);
					particles.RemoveAt(i);
					continue;
				}
				// Age is the fraction of lifetime used: with MaxTime 5, a particle 2 s old has an
				// Age of 0.4.
				particle.Age = particle.Time / MaxTime;

				// Update the particles position.
				particle.Position.X += particle.Velocity.X * elapsed;
				particle.Position.Y += particle.Velocity.Y * elapsed;
				// WrapAngle keeps rotation within -π to π so the value does not grow without
				// bound.
				particle.Rotation = MathHelper.WrapAngle(particle.Rotation + particle.RotationVelocity * elapsed);
				
				// Apply modifiers.
				if (Modifiers != null)
				{
					// Modifiers run after movement, so they see this frame's position.
					Modifiers.RunProcessors(elapsed, particle);
				}
			}

			return false;
		}

		public void Draw()
		{
			if (particles.Count > 0)
			{
				// All particles go to the batcher in one call with this emitter's texture and
				// blend state.
				Batcher.Draw(Texture, particles, BlendState);
			}
		}

		internal void Emit(ParticleEffect effect, EmitContext context)
		{
			if (! IsEnabled)
			{
				return;
			}
			if (EmitRate > 0)
			{
				// Get the elapsed time.
				float elapsed = effect.Entity.Scene.Elapsed;
				// Flip flop in interpolated coordinates [-1, 1].
				float inc = emitTime + elapsed;
				// Emission times are measured from the start of this frame. mu starts at minus the
				// carried time and advances by EmitRate for each emission, and mu / elapsed gives
				// how far between the old and new position that emission falls. Example: EmitRate
				// 0.2, emitTime 0.15 and elapsed 0.1 give inc 0.25 and mu -0.15. One pass makes mu
				// 0.05 and emits at 0.05 / 0.1 = 0.5, halfway along the path, leaving 0.05 as the
				// new emitTime.
				float mu = -emitTime;
				// Emit particles.
				while (inc > EmitRate)
				{
					mu += EmitRate;
					inc -= EmitRate;
					Emit(context, mu / elapsed);
				}
				// Store the elapsed time for future particle generation.
				emitTime = inc;
			}
			else
			{
				// A mu of 1 places the batch at the current emitter position.
				Emit(context, 1.0f);
			}
		}

		internal void Emit(EmitContext context, float mu)
		{
			// Interpolated emitter position.
			Vector2 lerped = Vector2.Lerp(context.OldPosition, context.Position, mu);

			// Get the rotation for the emitter.
			Matrix rotationMatrix = Matrix.Identity;
			// The matrix is built only for a nonzero rotation, so the unrotated case skips both
			// transforms.
			bool hasRotation = false;
			if (context.Rotation != 0.0f)
			{
				rotationMatrix = Matrix.CreateRotationZ(context.Rotation);
				hasRotation = true;
			}

			Vector2 particlePositionNormal;
			Vector2 particleForceNormal;
			float particleSpeed;

			// Generate particles.
			for (int i = 0; i < context.Quantity; i++)
			{
				// Try to get a particle.
				Particle particle = ParticleManager.Dequeue();
				if (particle == null)
				{
					// A failed dequeue ends the whole batch, not just this particle.
					return;				// Don't emmit particles when at capacity.
				}

				// Generate normalized global coordinates.
				this.GenerateOffsetAndForce(out particlePositionNormal, out particleForceNormal);

				// Rotate the result.
				if (hasRotation)
				{
					// Transform the position and force() to account for the emitter rotation.
					Vector2.Transform(ref particlePositionNormal, ref rotationMatrix, out particlePositionNormal);
					// Offset and force are both rotated, but the flips below apply to the force
					// only, so particles still start at the unflipped offset.
					Vector2.Transform(ref particleForceNormal, ref rotationMatrix, out particleForceNormal);
				}

				// Account for component flips.
				if (this.FlipHorizontal)
				{
					particleForceNormal.X = particleForceNormal.X * -1.0f;
				}
				if (this.FlipVertical)
				{
					particleForceNormal.Y = particleForceNormal.Y * -1.0f;
				}

				// Randomize the particle force speed.
				particleSpeed = RandomUtil.NextFloat(Speed);

				// Set the position.
				particle.Emitter = this;
				// Particles from ParticleManager may carry earlier values, so every field a new
				// particle uses is reset here.
				particle.Time = 0.0f;
				particle.Age = 0.0f;
				// The offset is added to the interpolated emitter position, and the velocity is
				// the unit force scaled by the random speed.
				particle.Position.X = lerped.X + particlePositionNormal.X;
				particle.Position.Y = lerped.Y + particlePositionNormal.Y;
				particle.Velocity.X = particleForceNormal.X * particleSpeed;
				particle.Velocity.Y = particleForceNormal.Y * particleSpeed;
				particle.Scale = new Vector2(RandomUtil.NextFloat(Scale));
				particle.Rotation = RandomUtil.NextFloat(Rotation);
				particle.RotationVelocity = RandomUtil.NextFloat(RotationVelocity);
				particle.Color = this.Color;

				particles.Add(particle);
			}
		}

		protected virtual void GenerateOffsetAndForce(out Vector2 offset, out Vector2 force)
		{
			// The base shape is a point emitter: every particle starts at the emitter position and
			// moves in a random direction.
			offset = Vector2.Zero;
			force = RandomUtil.NextUnitVector2();
		}

		internal void Clear()
		{
			// Hands every live particle back to ParticleManager, then empties the list.
			foreach (Particle particle in particles)
			{
				particle.Emitter = null;
				ParticleManager.Enqueue(particle);
			}
			particles.Clear();
		}

		internal void Remove(Particle particle)
		{
			// Unlike Clear and expiry in Update, this does not enqueue the particle back to
			// ParticleManager.
			particle.Emitter = null;
			particles.Remove(particle);
		}
	}
}
