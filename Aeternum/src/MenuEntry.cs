using Microsoft.Xna.Framework;
using IxteTia.Escapement.Components;
using IxteTia.Escapement;
using IxteTia.Escapement.Audio;
using System;
using IxteTia.Escapement.Utility;

namespace IxteTia.Aeternum
{
    class MenuEntry
    {
        // The state that this MenuEntry is in
        public bool IsEnabled { get; set; }

        // The description of this entry.
        public string Description { get; protected set; }

        // How quickly the fade in selection fades, in single percents per second
        public float SelectionFadeRate { get; protected set; }

        // Current selection fade amount.
        public float SelectionFade { get; private set; }

        // The amount of time to wait before checking input for this entry
        protected float PreWait { get; set; }

        // The amount of time to wait after responding to input for this entry
        protected float PostWait { get; set; }

        /// <summary>
        /// Constructs a new menu entry with the specified text.
        /// </summary>
        public MenuEntry(string description)
        {
            IsEnabled = true;
            Description = description;
            // At a rate of 1, a full fade takes an Elapsed total of 1.
            SelectionFadeRate = 1f;
        }

        public MenuEntry(string description, bool isEnabled)
        {
            IsEnabled = isEnabled;
            Description = description;
            SelectionFadeRate = 1f;
        }

        /// <summary>
        /// Event raised when the menu entry is selected.
        /// </summary>
        public event EventHandler Selected;

        public event MenuEntryHandler Decreased;

        public event MenuEntryHandler Increased;

        public virtual void OnSelectEntry()
        {
            // A disabled entry, or one with no Selected handler, plays the error cue and raises
            // nothing.
            if (IsEnabled && Selected != null)
            {
                AudioManager.PlayCue("MenuChoose");

                Selected(this, EventArgs.Empty);
            }
            else
            {
                AudioManager.PlayCue("MenuError");
            }
        }
        /// <summary>
        /// Unlike selection, a disabled or unhandled increase is silently ignored with no cue.
        /// </summary>
        public virtual void OnIncreaseEntry()
        {
            if (IsEnabled)
            {
                if (Increased != null)
                    Increased(this);
            }
        }
        public virtual void OnDecreaseEntry()
        {
            if (IsEnabled)
            {
                if (Decreased != null)
                    Decreased(this);
            }
        }

        /// <summary>
        /// The fade changes only when Update runs, so unselected entries must also be updated for
        /// their fade to fall back.
        /// </summary>
        public virtual void Update(MenuScene scene, bool isSelected)
        {
            // when the menu selection changes, entries are notified
            // via Update() invocations to determine which is
            // currently selected and if they need to fade

            // get our current fade percentage
            var fade = scene.Elapsed * SelectionFadeRate;

            if (isSelected)
            {
                // Clamped to 1; for example, Elapsed 0.25 at rate 2 adds 0.5.
                SelectionFade = Math.Min(SelectionFade + fade, 1);
            }
            else
            {
                // Clamped to 0 so the fade never goes negative.
                SelectionFade = Math.Max(SelectionFade - fade, 0);
            }
        }
    }
}
