/*
 * Action naming a sound cue that Actions.Run passes to AudioManager.PlayCue.
 */
using Microsoft.Xna.Framework;

using IxteTia.Escapement.Audio;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class PlaySound : IBulletAction
    {
        public string Cue
        { get; set; }

        public string GetActionType
        {
            get { return "PlaySound"; }
        }

        /// <summary>
        /// Without a cue argument, Cue is the empty string rather than null.
        /// </summary>
        public PlaySound()
        {
            this.Cue = string.Empty;
        }

        public PlaySound(string cue)
        {
            this.Cue = cue;
        }

        public IBulletAction Clone()
        {
            return new PlaySound(this.Cue);
        }
    }
}
