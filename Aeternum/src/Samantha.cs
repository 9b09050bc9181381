/*
 * Boss whose sprite bobs and rocks on a sine cycle while a cone of star particles trails from it.
 * The constructor attaches both the sprite and the trail to the entity, and Added puts them on the
 * scene's main layer. Each Update recomputes the sprite's tilt and height, then emits particles at
 * the sprite's point.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Particles;
using IxteTia.Escapement.Utility;
using Range = IxteTia.Escapement.Utility.Range;
using IxteTia.Escapement.Ballistics;

namespace IxteTia.Aeternum
{
	class Samantha : Boss
	{
		public AnimatedSprite Sprite
		{
			get { return this.sprite; }
		}
		
		AnimatedSprite sprite;
		ParticleEffect trail;
		float timer;
		public Samantha()
		{
			this.Add(this.sprite = AeternumGame.GlobalContent.Load<AnimatedSprite>(@"Sprites\Samantha").Clone(null) as AnimatedSprite);
			this.Add(this.trail =
			         new ParticleEffect
			         {
			         	Depth = -100,
			         	EmitOffset = new Vector2(0.2f, 0.45f),
			         	Emitters = new List<Emitter>
			         	{
			         		new ConeEmitter
			         		{
			         			MaxTime = 1,
			         			EmitRate = 0.05f, EmitQuantity = 2,
			         			Texture = AeternumGame.GlobalContent.Load<Texture2D>(@"Textures\Particles\star"),
			         			Speed = new Range(5.5f, 7.5f),
			         			Scale = new Range(0.2f),
			         			Rotation = new Range(0, MathHelper.Pi),
			         			RotationVelocity = new Range(-1f, 1f),
			         			Modifiers = new ModifierCollection()
			         			{
			         				new ColorInterpolator(new Vector3(1.0f, 0.8f, 0.9f), new Vector3(0.3f, 0.2f, 0.1f), Ease.CubicOut),
			         				new AlphaInterpolator(1.0f, 0.0f, Ease.SlowStayFast),
			         				new ScaleInterpolator(new Vector2(0.2f), new Vector2(0.5f), Ease.CubicIn),
			         				new DampingModifier(3.0f),
			         				new LinearGravityModifier(0, -3.0f),
			         			},
			         			Direction = new Expression(-MathHelper.PiOver4 / 4),
			         			Spread = new Expression(MathHelper.PiOver4 / 2),
			         		},
			         	},
			         });
		}
		
		public override void Added()
		{
			base.Added();
			this.Scene.MainLayer.Add(this.trail);
			this.Scene.MainLayer.Add(this.sprite);
		}
		
		public override void Update()
		{
			base.Update();
			// WrapAngle keeps the timer within -pi..pi; the 2pi jump at the wrap shifts both sine
			// arguments by 4pi, a whole number of periods, so the motion stays smooth.
			this.timer = MathHelper.WrapAngle(this.timer + Scene.Elapsed);
			// Tilt swings between 0 and pi/16 radians around a center of pi/32.
			this.sprite.Rotation = MathHelper.PiOver4 / 8 + (float)Math.Sin(2 + timer*2)*MathHelper.PiOver4/8;
			this.sprite.Y = (float)Math.Sin(this.timer*2)*0.05f;
			
			// Adding the sprite's offset makes the trail follow the bobbing sprite rather than the
			// fixed entity position.
			this.trail.Emit(this.Position + this.sprite.Position);
		}
	}
}
