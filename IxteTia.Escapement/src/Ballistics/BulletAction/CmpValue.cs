/*
 * Conditional action: Actions.Run pushes its nested Actions block once when Lhs compared with Rhs
 * gives Result.
 */
using Microsoft.Xna.Framework;

using IxteTia.Escapement.Utility;

namespace IxteTia.Escapement.Ballistics.BulletAction
{
    public class CmpValue : IBulletAction, IHasActions
    {
        public Expression Lhs
        { get; set; }
        
        public Expression Rhs
        { get; set; }
        
        /// <summary>
        /// The expected CompareTo outcome, for example 0 for equal.
        /// </summary>
        public int Result
        { get; set; }

        public Actions Actions
        { get; set; }

        public string GetActionType
        {
            get { return "CmpValue"; }
        }

        /// <summary>
        /// Leaves Lhs, Rhs and Actions null; they must be filled before Actions.Run reaches this
        /// action.
        /// </summary>
        public CmpValue()
        {
        }

        public CmpValue(Expression lhs, Expression rhs, int result, Actions actions)
        {
            this.Lhs = new Expression(lhs);
            this.Rhs = new Expression(rhs);
            this.Result = result;
            this.Actions = actions;
        }

        public IBulletAction Clone()
        {
            // The nested block is cloned through Actions.Clone.
            return new CmpValue(this.Lhs, this.Rhs, this.Result, this.Actions.Clone());
        }
    }
}
