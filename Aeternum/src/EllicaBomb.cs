/*
 * Circular bomb with a 3-second span that shows a ring of star particles while active and tests
 * bullets by circle overlap. The particle effect is built once in the constructor and attached
 * when the entity is added to a scene. Each update that finds the bomb active then emits it at the
 * bomb position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Particles;
using IxteTia.Escapement.Utility;
using Range = IxteTia.Escapement.Utility.Range;
using IxteTia.Escapement.Ballistics;

namespace IxteTia.Aeternum
{
	class EllicaBomb : Bomb
	{
		public float Radius { get; set; }
		
		ParticleEffect bombParticle;
		
		public EllicaBomb()
			: base(3.0f)
		{
			this.Scale = new Vector2(2);
			// Radius is read into both emitters below, so changing it later alters Contains but
			// not the particle ring.
			this.Radius = 2.5f;
			this.bombParticle = new ParticleEffect
			{
				Depth = -105,
				Emitters = new List<Emitter>
				{
					new CircleEmitter
					{
						MaxTime = 1,
						EmitRate = 0.05f, EmitQuantity = 1,
						Texture = AeternumGame.GlobalContent.Load<Texture2D>(@"Textures\Particles\star"),
						Speed = new Range(1.0f, 1.5f),
						Scale = new Range(0.15f, 0.15f),
						Rotation = new Range(0, MathHelper.Pi),
						Radius = this.Radius,
						Shell = true,
						Radiate = true,
						Modifiers = new ModifierCollection()
						{
							new ColorInterpolator(new Vector3(0.2f, 0.2f, 0.7f), Vector3.Zero, Ease.CubicIn),
							new AlphaInterpolator(1.0f, 0.0f, Ease.CubicOut),
						},
					},
					new CircleEmitter
					{
						MaxTime = 2,
						EmitRate = 0.02f, EmitQuantity = 4,
						BlendState = BlendState.Additive,
						Texture = AeternumGame.GlobalContent.Load<Texture2D>(@"Textures\Particles\star"),
						Speed = new Range(0),
						Scale = new Range(0.2f, 0.5f),
						Rotation = new Range(0, MathHelper.Pi),
						RotationVelocity = new Range(0.2f, 0.4f),
						Radius = this.Radius,
						Shell = true,
						Radiate = true,
						Modifiers = new ModifierCollection()
						{
							new ColorInterpolator(new Vector3(0.8f, 0.3f, 0.7f), Vector3.Zero, Ease.CubicIn),
							new AlphaInterpolator(0.85f, 0.0f, Ease.CubicOut),
						},
					},
				}
			};
		}
		
		public override void Added()
		{
			base.Added();
			this.Add(this.bombParticle);
			// The effect goes both onto this entity and onto the scene's main layer, which reads
			// Scene, so this must follow base.Added.
			this.Scene.MainLayer.Add(this.bombParticle);
		}
		
		public override void Update()
		{
			base.Update();
			if (this.IsActive)
			{
				this.bombParticle.Emit(this.Position);
			}
		}
		
		public override bool Contains(Bullet bullet)
		{
			// Two circles touch when the distance between centers is below the summed radii; with
			// Radius 2.5 and a bullet radius of 0.1, a bullet 2.55 away counts as inside.
			return Vector2.Distance(this.Position, bullet.BulletPosition) < this.Radius + bullet.Definition.Radius;
		}
	}
}
