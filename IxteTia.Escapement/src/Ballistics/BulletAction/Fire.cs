/*
 * A bullet action typed "Fire" whose data is inherited from BulletDefinition; Clone returns a
 * fresh instance built by the parameterless constructor.
 */
using IxteTia.Escapement.Utility;
using IxteTia.Escapement.Ballistics;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class Fire : BulletDefinition, IBulletAction
    {
        public string GetActionType
        {
            get { return "Fire"; }
        }

        public Fire() : base()
        {
        }

        public IBulletAction Clone()
        {
            return new Fire();
        }
    }
}
