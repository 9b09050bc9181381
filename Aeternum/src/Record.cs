/*
 * Draws one row of a score table as a transparent entity carrying five right-aligned texts: rank,
 * name, score, stage and continues. The constructor builds the texts at fixed pixel offsets. Added
 * attaches them both to the entity and to the scene's main layer, and Removed detaches them again.
 * Set and SetColor update all columns in place.
 */
using Microsoft.Xna.Framework;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using static IxteTia.Escapement.Global;
using System.Globalization;

namespace IxteTia.Aeternum
{
	internal class Record : Entity
	{
		private Text number;
		private Text name;
		private Text score;
		private Text stage;
		private Text continues;

		/// <summary>
		/// Empty row: dashes for name and stage, and zeros for score and continues.
		/// </summary>
		public Record (int number)
			: this (number, "---------------", 0, "-------", 0)
		{
		}

		public Record (int number, string name, long score, string stage, int continues)
		{
			Color = Color.Transparent;

			// Rank is shown one-based, so index 0 prints "1".
			this.number = new Text (Fonts.MenuFont, (number+1).ToString ()) {
				Position = PixelsToMeters (0, 0),
				HorizontalAlign = HorizontalAlign.Right,
				VerticalAlign = VerticalAlign.Center,
			};
			// Each column is right-aligned at its x offset (0, 420, 770, 965, 1010 pixels), so
			// values of varying width share a right edge.
			this.name = new Text (Fonts.MenuFont, name) {
				Position = PixelsToMeters (420, 0),
				HorizontalAlign = HorizontalAlign.Right,
				VerticalAlign = VerticalAlign.Center,
			};
			// Invariant culture keeps commas as group separators: 1234567 prints "1,234,567", and
			// 0 prints "0" through the final 0 placeholder.
			this.score = new Text (Fonts.MenuFont, score.ToString ("###,###,###,##0", CultureInfo.InvariantCulture)) {
				Position = PixelsToMeters (770, 0),
				HorizontalAlign = HorizontalAlign.Right,
				VerticalAlign = VerticalAlign.Center,
			};
			this.stage = new Text (Fonts.MenuFont, stage) {
				Position = PixelsToMeters (965, 0),
				HorizontalAlign = HorizontalAlign.Right,
				VerticalAlign = VerticalAlign.Center,
			};
			// Continues is drawn at half size and 20 pixels lower, after the stage column.
			this.continues = new Text (Fonts.MenuFont, continues.ToString ()) {
				Position = PixelsToMeters (1010, 20),
				Scale = new Vector2 (.5f),
				HorizontalAlign = HorizontalAlign.Right,
				VerticalAlign = VerticalAlign.Center,
			};
		}

		public void Set(string name, long score, string stage, int continues)
		{
			this.name.SetText (name);
			this.score.SetText (score.ToString("###,###,###,##0", CultureInfo.InvariantCulture));
			this.stage.SetText (stage);
			this.continues.SetText (continues);
			
		}

		public override void Added ()
		{
			base.Added ();
			Add (number);
			Add (name);
			Add (score);
			Add (stage);
			Add (continues);

			// The texts also go on the scene's main layer, which needs Scene, so this runs from
			// Added rather than from the constructor.
			Scene.MainLayer.Add (number);
			Scene.MainLayer.Add (name);
			Scene.MainLayer.Add (score);
			Scene.MainLayer.Add (stage);
			Scene.MainLayer.Add (continues);
		}

		public override void Removed ()
		{
			// Each text is removed before base.Removed, so none stays in the layer after the row
			// leaves.
			number.RemoveSelf ();
			name.RemoveSelf ();
			score.RemoveSelf ();
			stage.RemoveSelf ();
			continues.RemoveSelf ();
			base.Removed ();
		}

		public void SetColor (Color color)
		{
			this.number.Color = color;
			this.name.Color = color;
			this.score.Color = color;
			this.stage.Color = color;
			this.continues.Color = color;
		}
	}
}
