/*
 * Action with no data. When Actions.Run reaches it, the bullet is deactivated and its script
 * stops.
 */
using Microsoft.Xna.Framework;

using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class Kill : IBulletAction
    {
        public string GetActionType
        {
            get { return "Kill"; }
        }

        public IBulletAction Clone()
        {
            return new Kill();
        }
    }
}
