/*
 * Animates a boss whose body blinks at random intervals and whose brush sways constantly and can
 * be spun by Swing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
	class Candynce : Boss
	{
		private const float BrushSwingTimespan = 0.5f;

		private Sprite brush;

		private AnimatedSprite sprite;
		public AnimatedSprite Sprite { get { return sprite; } }

		private float blinkTime, brushTime, swingtime;

		public Candynce()
		{
			blinkTime = 3;

			Add(brush = AeternumGame.GlobalContent.Load<Sprite>("Sprites\\CandynceBrush").Clone() as Sprite);
			brush.Position = Global.PixelsToMeters(-11, 0);
			brush.Depth = -10;

			Add(sprite = AeternumGame.GlobalContent.Load<AnimatedSprite>("Sprites\\Candynce").Clone() as AnimatedSprite);
		}

		public override void Added()
		{
			base.Added();

			Scene.MainLayer.Add(brush);
			Scene.MainLayer.Add(sprite);
		}

		public override void Update()
		{
			base.Update();

			blinkTime -= Scene.Elapsed;

			// The timer resets to 2–7 seconds even when the body isn't idle, so that blink is
			// skipped.
			if (sprite.JustCycled && blinkTime <= 0)
			{
				blinkTime = RandomUtil.NextFloat(2, 7);
				if (sprite.CurrentAnimation.Name == "Idle")
					sprite.Play("Idle-Blink");
			}

			brushTime += Scene.Elapsed;
			// Wrapping at pi keeps the sway seamless, because sin(12t) repeats every pi/6, which
			// fits six times into pi.
			if (brushTime > MathHelper.Pi)
				brushTime -= MathHelper.Pi;

			if (swingtime > 0)
			{
				swingtime -= Scene.Elapsed;

				// The ratio falls from 1 to 0 over half a second and scales a full-turn offset
				// through the easing curve.
				brush.Rotation = MathHelper.PiOver4 + MathHelper.TwoPi * Escapement.Utility.Easing.Transform(Ease.CubeOut, swingtime / BrushSwingTimespan) + (float)Math.Sin(brushTime * 12) / 6;
			}
			else brush.Rotation = MathHelper.PiOver4 + (float)Math.Sin(brushTime * 12) / 6;
		}

		public void Swing() { swingtime = BrushSwingTimespan; }
	}
}
