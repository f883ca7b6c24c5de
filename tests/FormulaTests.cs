/*
 * Checks the formula parser. Run builds a Formula, fills its Values by position and executes it,
 * so each value goes to the variable at the same index of Symbols.
 */
using FormulaParser;
using Xunit;

namespace Tests
{
    public class FormulaTests
    {
        static double Run(string text, params double[] values)
        {
            var formula = new Formula(text);
            values.CopyTo(formula.Values, 0);
            return formula.Execute();
        }

        [Fact]
        public void OperatorsOfOneLevelRunLeftToRight()
        {
            // 10-2+3 gives 11 only when read left to right (right to left gives 5); 8/4*3 likewise
            // gives 6.
            Assert.Equal(11, Run("a-b+c", 10, 2, 3));
            Assert.Equal(6, Run("a/b*c", 8, 4, 3));
        }

        [Fact]
        public void ResultsOfMixedLevelsAreAllKept()
        {
            // 2*3 + 4*5 = 26: both products must survive into the sum.
            Assert.Equal(26, Run("a*b+c*d", 2, 3, 4, 5));
            Assert.Equal(17, Run("a+b*c-d", 2, 3, 5, 0));
        }

        [Fact]
        public void AFormulaOfOneTermGivesItsValue()
        {
            Assert.Equal(4, Run("(a)", 4));
            Assert.Equal(2.5, Run("2.5"));
        }

        [Fact]
        public void SymbolsAreVariablesInOrderOfFirstAppearance()
        {
            var formula = new Formula("(b + a) * b - 2.5");
            Assert.Equal(new[] { "b", "a" }, formula.Symbols);
            formula.Values[0] = 4;
            formula.Values[1] = 1;
            // With b=4 and a=1: (4+1)*4-2.5 = 17.5.
            Assert.Equal(17.5, formula.Execute());
        }
    }
}
