using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace IxteTia.Escapement.Input
{
    /// <summary>
    /// Button and keyboard mapping for an action.
    /// </summary>
    public class ActionMap
    {
        #region Properties.

        /// <summary>
        /// Buttons that trigger action.
        /// </summary>
        public List<Buttons> Buttons = new List<Buttons>(2);

        /// <summary>
        /// Keys that trigger action.
        /// </summary>
        public List<Keys> Keys = new List<Keys>(2);

        #endregion
    }
}
