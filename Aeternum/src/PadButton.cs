/*
 * Sprite showing one gamepad button icon cut from a strip of 64-pixel cells, with a brief
 * squash-and-fade when pressed. PressButton zeroes a timer that Update advances at ten units per
 * second up to 1, blending scale and color back to rest.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;

namespace IxteTia.Aeternum
{
	public class PadButton : Sprite
	{
		/// <summary>
		/// Each button's position in this list is its icon's column in the button texture; the
		/// static constructor fills the list in that order.
		/// </summary>
		static List<Buttons> buttonIndex;
		
		public Buttons CurrentButton;
		float buttonTimer = 1.0f;
		float buttonRate = 10.0f;
		
		public PadButton(Buttons button)
			: base(true, true)
		{
			this.Texture = Fonts.ButtonTexture;
			this.Color = Color.LightGray;
			this.Origin = new Vector2(32, 56);
			this.SetButton(button);
		}
		
		public void SetButton(Buttons button)
		{
			int index = buttonIndex.IndexOf(button);
			if (index >= 0)
			{
				this.CurrentButton = button;
				// Index 3 (Y) selects the cell starting at x 192.
				this.SourceRectangle = new Rectangle(index*64, 0, 64, 64);
			}
			else
			{
				// Buttons not in the list fall back to the A icon in the first column.
				this.CurrentButton = Buttons.A;
				this.SourceRectangle = new Rectangle(0, 0, 64, 64);
			}
		}
		
		public void PressButton()
		{
			this.buttonTimer = 0;
		}
		
		public override void Update()
		{
			base.Update();
			if (this.buttonTimer < 1)
			{
				this.buttonTimer += Entity.Scene.Elapsed * this.buttonRate;
				if (this.buttonTimer > 1) this.buttonTimer = 1;
				
				this.Color = Color.Lerp(Color.White, Color.LightGray, this.buttonTimer);
				// At timer 0 the icon is white and stretched to 1.6 by 0.8; after 0.1 seconds it
				// is back to light gray at normal scale.
				this.Scale = Vector2.Lerp(new Vector2(1.6f, 0.8f), Vector2.One, this.buttonTimer);
			}
		}
		
		static PadButton()
		{
			buttonIndex = new List<Buttons>();
			buttonIndex.Add(Buttons.A);
			buttonIndex.Add(Buttons.B);
			buttonIndex.Add(Buttons.X);
			buttonIndex.Add(Buttons.Y);
			buttonIndex.Add(Buttons.Start);
			buttonIndex.Add(Buttons.Back);
			buttonIndex.Add(Buttons.RightStick);
			buttonIndex.Add(Buttons.LeftStick);
			buttonIndex.Add(Buttons.LeftShoulder);
			buttonIndex.Add(Buttons.RightShoulder);
			buttonIndex.Add(Buttons.LeftTrigger);
			buttonIndex.Add(Buttons.RightTrigger);
			buttonIndex.Add(Buttons.DPadUp);
			buttonIndex.Add(Buttons.DPadRight);
			buttonIndex.Add(Buttons.DPadDown);
			buttonIndex.Add(Buttons.DPadLeft);
		}
	}
}
