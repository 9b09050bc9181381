/*
 * Lays the menu entries out on an ellipse around CirclePosition, each at an angle of its distance
 * from the selection divided by 3.5 radians, so the selection sits at angle zero. Update runs
 * after MenuScene has updated the entries, then rewrites their positions, tilt and depth each
 * frame. It wobbles unselected entries and moves a dark bar and the tooltip to the selected
 * entry's height. On transition off the chosen entry grows while the others sink.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class RadialMenu : MenuScene
    {
        #region Global

        /// <summary>
        /// Gets a value indicating whether the menu draw information for the selected entry at the bottom of the screen
        /// </summary>
        public bool ShowTooltip { get; protected set; }
        /// <summary>
        /// Defaults to a sixth of a turn; tilt is offset / (count - 1) times this, so with three
        /// entries and the first selected, the last tilts by the full amount.
        /// </summary>
        public float EntryRotationFactor = (float)((2.0 * Math.PI) * (1.0 / 6.0));

        #endregion

        #region Selection Data

        Sprite selectedBG;

        #endregion

        public Vector2 CirclePosition;
        public Vector2 CircleRadius;

        float timer;
        Text tooltip;

        public RadialMenu()
        {
            selectedBG = new Sprite(Screen.WhiteBox, new Vector2(1)) { Depth = -100, Color = Color.Transparent, Scale = new Vector2(640, 25), SamplerState = SamplerState.LinearClamp };
            tooltip = new Text(Fonts.MenuFont, 50)
            {
                Position = Global.PixelsToMeters(100, 0),
                Color = Color.Transparent,
                Scale = new Vector2(0.75f),
                HorizontalAlign = HorizontalAlign.Center,
                VerticalAlign = VerticalAlign.Center
            };

        }

        #region Methods overrides

        public override void Begin()
        {
            base.Begin();

            // Add components to the scene
            MainLayer.SortComparer = DepthComparer.Instance;
            MainLayer.Add(selectedBG);
            MainLayer.Add(tooltip);
        }

        public override void Update(GameTime gameTime, bool otherSceneHasFocus, bool coveredByOtherScene)
        {
            base.Update(gameTime, otherSceneHasFocus, coveredByOtherScene);

            // Wrapping into -pi to pi keeps the phase small with no visible jump, since sin and
            // cos repeat every 2 pi.
            timer = MathHelper.WrapAngle(timer + Elapsed);

            for (int i = 0; i < MenuEntries.Count; i++)
            {
                var entry = (RadialMenuEntry)MenuEntries[i];
                float offset = i - SelectedEntry;
                // During a transition the ring is turned back by up to 1 radian, unwinding as
                // TransitionPosition reaches 0.
                float turn = Easing.Transform(Ease.Linear, TransitionPosition);

                entry.Text.Depth = -Math.Abs(i - SelectedEntry);

                if (SceneState == SceneState.TransitionOff)
                {
                    if (i == SelectedEntry && IsEntrySelected)
                    {
                        // The chosen entry's scale grows to 1.8 as TransitionPosition reaches 1.
                        entry.EntryEntity.Scale = new Vector2(1 + Easing.Transform(Ease.QuadraticInOut, TransitionPosition) * 0.8f);
                    }
                    else
                    {
                        entry.Position.X = (float)(Math.Cos(offset / 3.5f) * CircleRadius.X + CirclePosition.X);
                        // Other entries sink by up to 3.5 units, with the easing input depending
                        // on each entry's index.
                        entry.Position.Y = (float)(Math.Sin(offset / 3.5f) * CircleRadius.Y + CirclePosition.Y + Easing.Transform(Ease.QuadraticOut, Easing.Step(TransitionPosition, i, MenuEntries.Count, 0.6f)) * 3.5f);
                    }
                }
                else
                {
                    entry.Position.X = (float)(Math.Cos(offset / 3.5f - turn) * CircleRadius.X + CirclePosition.X);
                    entry.Position.Y = (float)(Math.Sin(offset / 3.5f - turn) * CircleRadius.Y + CirclePosition.Y);

                    // With one entry the division would be by zero, so it stays upright.
                    if (MenuEntries.Count <= 1) entry.EntryEntity.Rotation = 0;
                    else entry.EntryEntity.Rotation = ((offset / (MenuEntries.Count - 1)) * EntryRotationFactor);

                    if (i != SelectedEntry)
                    {
                        // Each unselected entry circles with radius 0.05, its phase shifted a
                        // sixteenth of a turn per step from the selection.
                        entry.Position.X += (float)Math.Cos(timer + offset * MathHelper.TwoPi / 16) * 0.05f;
                        entry.Position.Y += (float)Math.Sin(timer + offset * MathHelper.TwoPi / 16) * 0.05f;
                    }
                }
            }

            if (ShowTooltip)
            {
                tooltip.Color = Color.White * 0.8f * Easing.Transform(Ease.Linear, 1 - TransitionPosition) * MenuEntries[SelectedEntry].SelectionFade;
            }

            selectedBG.Color = Color.Black * 0.7f * Easing.Transform(Ease.Linear, 1 - TransitionPosition);
            // SelectedEntry indexes the list here, so Update needs at least one entry.
            tooltip.Y = selectedBG.Y = ((RadialMenuEntry)MenuEntries[SelectedEntry]).EntryEntity.Y;
        }

        protected override void OnEntryChanged()
        {
            tooltip.SetText(MenuEntries[SelectedEntry].Description);
        }

        #endregion

        public void AddEntry(RadialMenuEntry entry, EventHandler onSelected)
        {
            // Moving the selection resets the tooltip, but the starting selection does not, so the
            // entry added at SelectedEntry's index sets it.
            if (MenuEntries.Count == SelectedEntry)
            {
                tooltip.SetText(entry.Description);
            }

            entry.AddToMenu(this, onSelected);

            float offset = MenuEntries.Count - SelectedEntry;
            // Both start at 1.5 times the radius; Update later places Position at the plain
            // radius.
            entry.Position.X = entry.EntryEntity.X = (float)(Math.Cos(offset / 3.5f) * CircleRadius.X * 1.5f + CirclePosition.X);
            entry.Position.Y = entry.EntryEntity.Y = (float)(Math.Sin(offset / 3.5f) * CircleRadius.Y * 1.5f + CirclePosition.Y);
        }
    }
}
