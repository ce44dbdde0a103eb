/*
 * Checks MathExpr parsing and evaluation: operator precedence and grouping, variables set on a
 * Context, built-in functions, and refusal of bad input. Eval uses an empty Context, so any
 * variable in its expression is undefined.
 */
using Ralbevel.MathExprs;
using Xunit;

namespace Game.Tests
{
    public class MathExprTests
    {
        private static double Eval(string expr) { return MathExpr.Parse(expr).Evaluate(new MathExpr.Context()); }

        /// <summary>
        /// "10-2-3" groups to the left and gives 5, not 11. "2^3^2" groups to the right and gives
        /// 2^9=512. In "-2^2+1" the power binds before the minus, giving -4+1=-3.
        /// </summary>
        [Theory]
        [InlineData("10-2-3", 5)]
        [InlineData("8/2*2", 8)]
        [InlineData("2^3^2", 512)]
        [InlineData("-2^2+1", -3)]
        [InlineData("1+2*3", 7)]
        [InlineData("(1+2)*3", 9)]
        public void OperatorsGroupAndBindAsInArithmetic(string expr, double expected)
        {
            Assert.Equal(expected, Eval(expr), 9);
        }

        [Fact]
        public void VariablesAndFunctionsAreEvaluated()
        {
            var ctx = new MathExpr.Context();
            ctx["difficulty"] = 0.5;
            // max(0.2, 1-0.5) gives 0.5.
            Assert.Equal(0.5, MathExpr.Parse("max(0.2, 1 - difficulty)").Evaluate(ctx), 9);
            // clamp(6.4, 4, 8) leaves 6.4, and round then gives 6.
            Assert.Equal(6, MathExpr.Parse("round(clamp(6.4, 4, 8))").Evaluate(ctx), 9);
        }

        [Fact]
        public void MalformedExpressionsAreRefused()
        {
            Assert.ThrowsAny<System.Exception>(() => MathExpr.Parse("1 +"));
            Assert.ThrowsAny<System.Exception>(() => MathExpr.Parse("(1 + 2"));
            Assert.ThrowsAny<System.Exception>(() => Eval("undefinedVar * 2"));
        }

        [Fact]
        public void AContextStaysUsableAfterFailedEvaluations()
        {
            var ctx = new MathExpr.Context();
            MathExpr failing = MathExpr.Parse("2 * undefinedVar");
            // Twenty failed evaluations on the same context must leave it able to evaluate a good
            // expression afterwards.
            for (int i = 0; i < 20; i++) Assert.ThrowsAny<System.Exception>(() => failing.Evaluate(ctx));
            Assert.Equal(3, MathExpr.Parse("1 + 2").Evaluate(ctx), 9);
        }
    }
}
