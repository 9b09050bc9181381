/*
 * Shows a centered credit title with a column of credit lines below it, each added as a component
 * and to the scene's tutorial layer. It then fades the entity's color in over the first second and
 * out over the last second, and removes itself once the eight-second duration has passed.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum {
	internal class EndCredit : Entity {
		private Text creditTitle;
		private List<Text> creditTexts;
		private float timer, duration = 8f;

		public EndCredit(string title, params string[] credits) {
			Color = Color.Transparent;
			creditTitle = new Text(Fonts.MenuFont, title) {
				Position = Global.PixelsToMeters(320, 240),
				HorizontalAlign = HorizontalAlign.Center,
				VerticalAlign = VerticalAlign.Center
			};
			creditTexts = new List<Text>(credits.Length);
			for(int i = 0; i < credits.Length; i++) {
				var text = new Text(Fonts.TitleFont, credits[i]) {
					Position = Global.PixelsToMeters(320, 310 + i * 60),
					Scale = new Vector2(0.9f),
					HorizontalAlign = HorizontalAlign.Center,
					VerticalAlign = VerticalAlign.Center,
				};
				creditTexts.Add(text);
			}
		}

		public override void Added() {
			base.Added();
			Add(creditTitle);
			Session.Scene.TutorialLayer.Add(creditTitle);
			foreach(var text in creditTexts) {
				Add(text);
				Session.Scene.TutorialLayer.Add(text);
			}
		}

		public override void Update() {
			base.Update();

			// This check runs before the elapsed time is added, so removal happens on the frame
			// after the timer passes the duration.
			if(timer > duration) {
				RemoveSelf();
				return;
			}

			timer += Scene.Elapsed;

			if(timer < 1f) Color = Color.White * Easing.Transform(Ease.ElasticOut20, timer / 1f);
			else if(timer > duration - 1f) Color = Color.White * Easing.Transform(Ease.ElasticOut20, MathHelper.Min((duration - timer) / 1f, 1f));
		}
	}
}
