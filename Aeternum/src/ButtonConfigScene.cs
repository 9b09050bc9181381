/*
 * Builds a radial menu that remaps three gamepad actions and resets them to their defaults.
 * RadialMenuEntry pairs an entity with a text label, pulls the entity toward a target Position
 * with a damped spring, and scales and tints it from the selection fade that MenuEntry keeps.
 * ButtonConfigEntry adds a pad-button icon, and increase or decrease steps it through a fixed ring
 * of eight buttons before raising the base events. ButtonConfigScene handles those events by
 * rewriting the matching InputSet map. The entries are built in the constructor but only added to
 * the menu in Begin.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using IxteTia.Escapement.Components;
using IxteTia.Escapement;
using IxteTia.Escapement.Input;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    /// <summary>
    /// Position is the rest point of the spring, and Update pulls EntryEntity toward it every
    /// frame.
    /// </summary>
    class RadialMenuEntry : MenuEntry
    {
        // Parameters
        private const float stiffness = 160;
        /// <summary>
        /// With these values the damping ratio is 40 / (2·√(160·5)) ≈ 0.71, so the entry settles
        /// with a small overshoot.
        /// </summary>
        private const float damping = 40;
        private const float mass = 5;

        // Velocity
        private Vector2 linearVelocity = Vector2.Zero;

        public Vector2 Position;
        public Entity EntryEntity;
        public Text Text;

        /// <summary>
        /// Entries built through this overload are always enabled.
        /// </summary>
        public RadialMenuEntry(RadialMenu menu, string text, string description) : this(menu, text, description, true) { }
        public RadialMenuEntry(RadialMenu menu, string text, string description, bool isEnabled) : base(description, isEnabled)
        {
            // MenuEntry.Update adds Elapsed × rate to the fade, so a rate of 5 takes the fade from
            // 0 to 1 in 0.2 s.
            SelectionFadeRate = 5f;

            // The entity starts transparent, and Update sets its colour from the scene transition.
            EntryEntity = new Entity()
            {
                Color = Color.Transparent
            };

            Text = new Text(Fonts.MenuFont, text)
            {
                HorizontalAlign = HorizontalAlign.Middle,
                VerticalAlign = VerticalAlign.Middle
            };
            // AddToMenu also puts the label on the menu's main layer.
            EntryEntity.Add(Text);
        }

        public override void Update(MenuScene scene, bool isSelected)
        {
            // The base call updates SelectionFade first, because the scaling below reads it.
            base.Update(scene, isSelected);

            // Spring
            var displacement = Vector2.Zero;
            displacement.X = EntryEntity.X - Position.X;
            displacement.Y = EntryEntity.Y - Position.Y;
            // Damped Hooke's law: the force pulls against the offset from Position and against the
            // current velocity.
            var force = -stiffness * displacement - damping * linearVelocity;
            var accel = force / mass;
            // The velocity gets half its change before the position moves and half after. Example:
            // with Elapsed 1/60, offset X = 1 and velocity 0, accel is −32, velocity becomes
            // −0.267, and X moves by about −0.0044.
            linearVelocity += accel * scene.Elapsed * 0.5f;

            EntryEntity.X += linearVelocity.X * scene.Elapsed;
            EntryEntity.Y += linearVelocity.Y * scene.Elapsed;

            linearVelocity += accel * scene.Elapsed * 0.5f;

            // Menu items should scale based on whether they are selected.
            EntryEntity.ScaleX = MathHelper.Lerp(0.8f, 1f, Easing.Transform(Ease.SineOut, Easing.Step(SelectionFade, 0, 2, 0.8f)));
            // Both axes go from 0.8 when unselected to 1 when selected, but Y uses a different
            // step argument and curve, so the two axes are eased differently.
            EntryEntity.ScaleY = MathHelper.Lerp(0.8f, 1f, Easing.Transform(Ease.SineInOut, Easing.Step(SelectionFade, 1, 2, 0.8f)));
            // At TransitionPosition 0 the entity is fully white, and it fades out as the value
            // reaches 1.
            EntryEntity.Color = Color.White * Easing.Transform(Ease.CubeOut, 1f - scene.TransitionPosition);

            if (IsEnabled)
            {
                // The colour of an enabled label follows the selection fade, while a disabled
                // label ignores selection and only fades with the transition.
                Text.Color = Color.Lerp(Fonts.MenuColor, Fonts.MenuSelectedColor, SelectionFade);
            }
            else
            {
                Text.Color = Fonts.MenuDisabledColor * (1f - scene.TransitionPosition);
            }
        }

        /// <summary>
        /// If onSelected is null, Selected stays empty, so choosing the entry plays the error cue
        /// in OnSelectEntry.
        /// </summary>
        public virtual void AddToMenu(RadialMenu menu, EventHandler onSelected)
        {
            menu.Add(EntryEntity);
            menu.MainLayer.Add(Text);
            menu.MenuEntries.Add(this);

            Selected += onSelected;
        }
    }

    class ButtonConfigEntry : RadialMenuEntry
    {
        /// <summary>
        /// Every entry cycles through this same static ring in this order.
        /// </summary>
        static List<Buttons> availableButtons = new List<Buttons>
        {
            Buttons.A,
            Buttons.B,
            Buttons.X,
            Buttons.Y,
            Buttons.LeftShoulder,
            Buttons.RightShoulder,
            Buttons.LeftTrigger,
            Buttons.RightTrigger
        };

        public PadButton PadButton;

        public ButtonConfigEntry(RadialMenu menu, string text, string description, Buttons button)
            : base(menu, text, description)
        {
            // The icon is offset inside the entity and is attached to it in AddToMenu.
            PadButton = new PadButton(button)
            {
                Position = Global.PixelsToMeters(140, 16)
            };
        }

        public override void AddToMenu(RadialMenu menu, EventHandler onSelected)
        {
            base.AddToMenu(menu, onSelected);

            EntryEntity.Add(PadButton);
            menu.MainLayer.Add(PadButton);
        }

        public override void OnIncreaseEntry()
        {
            // When the current button is not in the list, IndexOf gives −1 and this yields 0 (A).
            // From RightTrigger, index 7 + 1 = 8 is past the end and wraps to 0.
            int i = availableButtons.IndexOf(PadButton.CurrentButton) + 1;
            if (i > availableButtons.Count - 1)
                i = 0;

            PadButton.SetButton(availableButtons[i]);
            PadButton.PressButton();

            // The base event is raised after the button is set, so the handlers read the new
            // CurrentButton.
            base.OnIncreaseEntry();
        }

        public override void OnDecreaseEntry()
        {
            // From A, 0 − 1 wraps to 7 (RightTrigger). A button that is not in the list gives −2
            // and also wraps to the last entry.
            int i = availableButtons.IndexOf(PadButton.CurrentButton) - 1;
            if (i < 0)
                i = availableButtons.Count - 1;

            PadButton.SetButton(availableButtons[i]);
            PadButton.PressButton();

            base.OnDecreaseEntry();
        }
    }

    class ButtonConfigScene : RadialMenu
    {
        ButtonConfigEntry fireEntry;
        ButtonConfigEntry bombEntry;
        ButtonConfigEntry focusEntry;
        RadialMenuEntry resetEntry;
        RadialMenuEntry exitEntry;

        public ButtonConfigScene()
        {
            ButtonCancel = true;

            CirclePosition = new Vector2(0.5f, 0);
            CircleRadius = new Vector2(2f, 2.5f);

            // Create our menu entries
            fireEntry = new ButtonConfigEntry(this, "Fire:", "Main attack", InputManager.InputSet["Fire1"].Buttons[0]);
            // Both directions share one handler because it only reads the button the entry now
            // shows.
            fireEntry.Increased += FireChanged;
            fireEntry.Decreased += FireChanged;

            // The Shield entry is bound to the "Fire2" map.
            bombEntry = new ButtonConfigEntry(this, "Shield:", "Emergency bullet absorb shield", InputManager.InputSet["Fire2"].Buttons[0]);
            bombEntry.Increased += BombChanged;
            bombEntry.Decreased += BombChanged;

            focusEntry = new ButtonConfigEntry(this, "Focus:", "Focus mode", InputManager.InputSet["Focus"].Buttons[0]);
            focusEntry.Increased += FocusChanged;
            focusEntry.Decreased += FocusChanged;

            resetEntry = new RadialMenuEntry(this, "Reset", "Reset buttons to default");
            exitEntry = new RadialMenuEntry(this, "Back", "Return to options");
        }

        void FireChanged(MenuEntry entry)
        {
            var map = InputManager.InputSet["Fire1"];
            // The list is replaced with one element, so any other buttons bound to this action are
            // dropped.
            map.Buttons = new List<Buttons>
            {
                ((ButtonConfigEntry)entry).PadButton.CurrentButton
            };
        }

        void BombChanged(MenuEntry entry)
        {
            var map = InputManager.InputSet["Fire2"];
            map.Buttons = new List<Buttons>
            {
                ((ButtonConfigEntry)entry).PadButton.CurrentButton
            };
        }

        void FocusChanged(MenuEntry entry)
        {
            var map = InputManager.InputSet["Focus"];
            map.Buttons = new List<Buttons>
            {
                ((ButtonConfigEntry)entry).PadButton.CurrentButton
            };
        }

        /// <summary>
        /// The defaults are read back from InputSet after Reset and pushed to the icons only,
        /// because the maps already hold them.
        /// </summary>
        void ResetEntrySelected(object sender, EventArgs e)
        {
            InputManager.InputSet.Reset();

            fireEntry.PadButton.SetButton(InputManager.InputSet["Fire1"].Buttons[0]);
            fireEntry.PadButton.PressButton();

            bombEntry.PadButton.SetButton(InputManager.InputSet["Fire2"].Buttons[0]);
            bombEntry.PadButton.PressButton();

            focusEntry.PadButton.SetButton(InputManager.InputSet["Focus"].Buttons[0]);
            focusEntry.PadButton.PressButton();
        }

        public override void Begin()
        {
            base.Begin();

            // These entries get no Selected handler; they are changed with increase and decrease,
            // and pressing select plays the error cue.
            AddEntry(fireEntry, null);
            AddEntry(bombEntry, null);
            AddEntry(focusEntry, null);
            AddEntry(resetEntry, ResetEntrySelected);
            // Back runs the same cancel path as the cancel button.
            AddEntry(exitEntry, OnCancel);
        }
    }
}
