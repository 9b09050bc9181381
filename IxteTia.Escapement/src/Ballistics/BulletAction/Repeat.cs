/*
 * A bullet action typed "Repeat" that pairs a Count expression with a nested Actions list; Clone
 * wraps Count in a new Expression and clones the Actions.
 */
using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class Repeat : IBulletAction, IHasActions
    {
        // repetition
        public Expression Count
        {
            get; set;
        }

        public Actions Actions { get; set; }


        public string GetActionType
        {
            get { return "Repeat"; }
        }

        public Repeat()
        {
        }
        public Repeat(int count, Actions actions)
        {
            this.Count = new Expression(count);
            Actions = actions;
        }
        public Repeat(Expression count, Actions actions)
        {
            // Copies the flags and the cached result, but the postfix token list object is shared
            // with count.
            this.Count = new Expression(count);
            Actions = actions;
        }



        public IBulletAction Clone()
        {
            return new Repeat(Count, Actions.Clone());
        }
    }
}
