/*
 * Holds a named set of input bindings, mapping action names to the gamepad buttons and keyboard
 * keys that trigger them. The constructor leaves the map empty and Reset fills it with the default
 * bindings, so indexer lookups only succeed after Reset or after ActionMaps has been filled some
 * other way.
 */
namespace IxteTia.Escapement.Input {
    using System.Collections.Generic;
    using Microsoft.Xna.Framework.Input;

    public class InputSet {
        public string Name { get; set; }

        /// <summary>
        /// The public setter lets the whole dictionary be replaced; Reset then clears and refills
        /// the new one.
        /// </summary>
        public Dictionary<string, ActionMap> ActionMaps { get; set; }

        /// <summary>
        /// Keys are case-sensitive action names such as "Jump"; an unknown name throws
        /// KeyNotFoundException rather than returning null.
        /// </summary>
        public ActionMap this[string key] {
            get {
                return this.ActionMaps[key];
            }
        }

        public InputSet() {
            this.ActionMaps = new Dictionary<string, ActionMap>();
        }

        public void Reset() {
            // Clearing first lets Reset run more than once; without it, the Add calls below would
            // throw on keys already present.
            this.ActionMaps.Clear();

            // Menu.
            ActionMap menuAction = new ActionMap();
            // Start also triggers MenuOk, and Escape also triggers MenuCancel, so one press can
            // match more than one action.
            menuAction.Buttons.Add(Buttons.Start);
            menuAction.Keys.Add(Keys.Escape);
            this.ActionMaps.Add("Menu", menuAction);

            // MenuOk.
            ActionMap menuOkAction = new ActionMap();
            menuOkAction.Buttons.Add(Buttons.A);
            menuOkAction.Buttons.Add(Buttons.Start);
            menuOkAction.Keys.Add(Keys.Space);
            menuOkAction.Keys.Add(Keys.Enter);
            this.ActionMaps.Add("MenuOk", menuOkAction);

            // MenuBack.
            ActionMap menuBackAction = new ActionMap();
            // Keys.Back is the Backspace key; the Back button is shared with MenuCancel.
            menuBackAction.Buttons.Add(Buttons.Back);
            menuBackAction.Keys.Add(Keys.Back);
            this.ActionMaps.Add("MenuBack", menuBackAction);

            // MenuCancel.
            ActionMap menuCancelAction = new ActionMap();
            menuCancelAction.Buttons.Add(Buttons.B);
            menuCancelAction.Buttons.Add(Buttons.Back);
            menuCancelAction.Keys.Add(Keys.Escape);
            this.ActionMaps.Add("MenuCancel", menuCancelAction);

            // MenuUp.
            ActionMap menuUpAction = new ActionMap();
            // Menu directions accept both the D-pad and the left thumbstick, while the plain Up,
            // Down, Left and Right actions below use the D-pad only; all of them share the arrow
            // keys and W, A, S and D.
            menuUpAction.Buttons.Add(Buttons.DPadUp);
            menuUpAction.Buttons.Add(Buttons.LeftThumbstickUp);
            menuUpAction.Keys.Add(Keys.Up);
            menuUpAction.Keys.Add(Keys.W);
            this.ActionMaps.Add("MenuUp", menuUpAction);

            // MenuDown.
            ActionMap menuDownAction = new ActionMap();
            menuDownAction.Buttons.Add(Buttons.DPadDown);
            menuDownAction.Buttons.Add(Buttons.LeftThumbstickDown);
            menuDownAction.Keys.Add(Keys.Down);
            menuDownAction.Keys.Add(Keys.S);
            this.ActionMaps.Add("MenuDown", menuDownAction);

            // MenuLeft.
            ActionMap menuLeftAction = new ActionMap();
            menuLeftAction.Buttons.Add(Buttons.DPadLeft);
            menuLeftAction.Buttons.Add(Buttons.LeftThumbstickLeft);
            menuLeftAction.Keys.Add(Keys.Left);
            menuLeftAction.Keys.Add(Keys.A);
            this.ActionMaps.Add("MenuLeft", menuLeftAction);

            // MenuRight.
            ActionMap menuRightAction = new ActionMap();
            menuRightAction.Buttons.Add(Buttons.DPadRight);
            menuRightAction.Buttons.Add(Buttons.LeftThumbstickRight);
            menuRightAction.Keys.Add(Keys.Right);
            menuRightAction.Keys.Add(Keys.D);
            this.ActionMaps.Add("MenuRight", menuRightAction);

            // PageLeft.
            ActionMap pageLeftAction = new ActionMap();
            // Paging uses the shoulder buttons and the Q and E keys, which no other action here
            // uses.
            pageLeftAction.Buttons.Add(Buttons.LeftShoulder);
            pageLeftAction.Keys.Add(Keys.Q);
            this.ActionMaps.Add("PageLeft", pageLeftAction);

            // PageRight.
            ActionMap pageRightAction = new ActionMap();
            pageRightAction.Buttons.Add(Buttons.RightShoulder);
            pageRightAction.Keys.Add(Keys.E);
            this.ActionMaps.Add("PageRight", pageRightAction);

            // Up.
            ActionMap upAction = new ActionMap();
            upAction.Buttons.Add(Buttons.DPadUp);
            upAction.Keys.Add(Keys.Up);
            upAction.Keys.Add(Keys.W);
            this.ActionMaps.Add("Up", upAction);

            // Down.
            ActionMap downAction = new ActionMap();
            downAction.Buttons.Add(Buttons.DPadDown);
            downAction.Keys.Add(Keys.Down);
            downAction.Keys.Add(Keys.S);
            this.ActionMaps.Add("Down", downAction);

            // Left.
            ActionMap leftAction = new ActionMap();
            leftAction.Buttons.Add(Buttons.DPadLeft);
            leftAction.Keys.Add(Keys.Left);
            leftAction.Keys.Add(Keys.A);
            this.ActionMaps.Add("Left", leftAction);

            // Right.
            ActionMap rightAction = new ActionMap();
            rightAction.Buttons.Add(Buttons.DPadRight);
            rightAction.Keys.Add(Keys.Right);
            rightAction.Keys.Add(Keys.D);
            this.ActionMaps.Add("Right", rightAction);

            // Jump.
            ActionMap jumpAction = new ActionMap();
            // A and Space also trigger MenuOk.
            jumpAction.Buttons.Add(Buttons.A);
            jumpAction.Keys.Add(Keys.Space);
            this.ActionMaps.Add("Jump", jumpAction);

            // Fire1.
            ActionMap fire1Action = new ActionMap();
            // Gamepad X triggers Fire1 while keyboard X triggers Fire3; buttons and keys live in
            // separate lists, so the two never clash. Every list filled here holds at most two
            // entries, matching the capacity ActionMap gives them.
            fire1Action.Buttons.Add(Buttons.X);
            fire1Action.Keys.Add(Keys.LeftControl);
            fire1Action.Keys.Add(Keys.RightControl);
            this.ActionMaps.Add("Fire1", fire1Action);

            // Fire2.
            ActionMap fire2Action = new ActionMap();
            // B also triggers MenuCancel.
            fire2Action.Buttons.Add(Buttons.B);
            fire2Action.Keys.Add(Keys.LeftAlt);
            fire2Action.Keys.Add(Keys.RightAlt);
            this.ActionMaps.Add("Fire2", fire2Action);

            // Fire3.
            ActionMap fire3Action = new ActionMap();
            fire3Action.Buttons.Add(Buttons.Y);
            fire3Action.Keys.Add(Keys.X);
            this.ActionMaps.Add("Fire3", fire3Action);

            // Focus.
            ActionMap focusAction = new ActionMap();
            // Only the left Shift key is bound, unlike the fire actions, which bind both Control
            // keys or both Alt keys.
            focusAction.Buttons.Add(Buttons.RightTrigger);
            focusAction.Keys.Add(Keys.LeftShift);
            this.ActionMaps.Add("Focus", focusAction);
        }
    }
}
