/*
 * Base for a named, drawable layer held by a Scene. Subclasses supply Draw, and Added and Removed
 * are empty hooks they may override.
 */
using Microsoft.Xna.Framework.Graphics;
using IxteTia.Escapement.Components;
using IxteTia.Escapement.Rendering;

namespace IxteTia.Escapement
{
    public abstract class Layer
    {
        #region Properties.

        public Scene Scene
        {
            get;
            // Only code in this assembly can set Scene.
            internal set;
        }

        public string Name
        {
            get;
            set;
        }

        #endregion

        #region Constructors.

        public Layer(string name)
        {
            Name = name;
        }

        #endregion

        #region Methods. 

        public virtual void Added()
        { }

        public virtual void Removed()
        { }

        public abstract void Draw(Camera camera);

        #endregion
    }
}
