/*
 * Evaluates infix strings through Expression to check precedence, associativity, bracket kinds,
 * functions, constants, positional parameters, registered variables, and the exceptions the
 * constructor raises.
 */
using System;
using IxteTia.Escapement.Utility;
using Xunit;

namespace IxteTia.Tests.Engine
{
    // Expression parses with a shared static buffer: classes that parse run in one collection, not in parallel.
    [Collection("Expression")]
    public class ExpressionTests
    {
        [Theory]
        [InlineData("1+2*3", 7f)]
        [InlineData("(1+2)*3", 9f)]
        [InlineData("2*[1+{2}]", 6f)]
        [InlineData("10-4-3", 3f)]
        [InlineData("8/4/2", 1f)]
        [InlineData("2^3^2", 512f)]
        [InlineData("7%4+1.5", 4.5f)]
        [InlineData("-pi/16", -0.19634954f)]
        [InlineData("sqrt(16)+floor(2.7)*ceil(0.2)", 6f)]
        [InlineData("sin(pi/2)+cos(0)", 2f)]
        [InlineData("ln(e^3)", 3f)]
        [InlineData("(-2)*3", -6f)]
        [InlineData("2*-3", -6f)]
        [InlineData("up+downleft", MathF.PI / 4)]
        public void EvaluatesOperatorsFunctionsAndConstants(string infix, float expected)
        {
            // The rows pin associativity: 10-4-3 = 3 and 8/4/2 = 1 group left, 2^3^2 = 2^9 = 512
            // groups right, and [ ] and { } group like ( ).
            Assert.Equal(expected, new Expression(infix).Result(), 0.0001f);
        }

        [Theory]
        [InlineData("$1*2+1", 3f, 7f)]
        [InlineData("sqrt($1)", 9f, 3f)]
        [InlineData("$1-1", 3f, 2f)]
        public void ParameterTakesTheArgument(string infix, float p1, float expected)
        {
            // $1 names the first argument passed to Result, so $1*2+1 with 3 gives 7.
            Assert.Equal(expected, new Expression(infix).Result(p1), 0.0001f);
        }

        [Fact]
        public void VariablesAreReadAtEachEvaluationAndUnknownOnesAreOne()
        {
            float rank = 2f;
            Expression.SetVariable("TestRank", () => rank);
            var expression = new Expression("testrank*3+nosuchvariable");
            // Variable names match regardless of case and unknown names read as 1: 2*3+1 = 7, then
            // 4*3+1 = 13, and after unsetting 1*3+1 = 4.
            Assert.Equal(7f, expression.Result());
            rank = 4f;
            Assert.Equal(13f, expression.Result());
            Expression.UnsetVariable("TestRank");
            Assert.Equal(4f, expression.Result());
        }

        [Theory]
        [InlineData("$0", typeof(IndexOutOfRangeException))]
        [InlineData("$x", typeof(IndexOutOfRangeException))]
        [InlineData("1/0", typeof(DivideByZeroException))]
        [InlineData("min(1,2)", typeof(NotImplementedException))]
        public void RejectsWhatItCannotEvaluate(string infix, Type exception)
        {
            // Each failure is raised by the constructor itself, before Result is called, so an
            // expression that cannot be evaluated cannot be built at all.
            Assert.Throws(exception, () => new Expression(infix));
        }
    }
}
