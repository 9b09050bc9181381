/*
 * Delegate that returns a float on demand, for expression variables.
 */
namespace IxteTia.Escapement.Utility
{
    public delegate float ExpressionVariable();
}
