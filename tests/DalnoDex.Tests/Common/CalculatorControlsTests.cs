using DalnoDex.Common.Controls;
using Xunit;

namespace DalnoDex.Tests.Common
{
    /// <summary>
    /// The calculator window's keypad drives CalculatorViewModel through its commands, as
    /// CalculatorView binds them.
    /// </summary>
    public class CalculatorControlsTests
    {
        /// <summary>
        /// Keys are separated by spaces: "=", "C" and the four operators are commands, and any
        /// other token is typed digit by digit, so "12" presses 1 and then 2.
        /// </summary>
        private static CalculatorViewModel Press(string keys)
        {
            var vm = new CalculatorViewModel();
            foreach (var k in keys.Split(' '))
            {
                if (k == "=") vm.ResultCommand.Execute();
                else if (k == "C") vm.ClearCommand.Execute();
                else if ("+-*/".Contains(k)) vm.OperaterCommand.Execute(k);
                else foreach (var c in k) vm.NumberCommand.Execute(c.ToString());
            }
            return vm;
        }

        [Fact]
        public void ChainsLeftToRightAndRepeatsTheLastOperationOnEquals()
        {
            // Operators apply left to right with no precedence, so (12 + 3) * 4 = 60, and pressing
            // = again repeats * 4 to give 240.
            var vm = Press("12 + 3 * 4 =");
            Assert.Equal("60", vm.DisplayString.Value);

            vm.ResultCommand.Execute();
            Assert.Equal("240", vm.DisplayString.Value);
        }

        [Fact]
        public void DivisionByZeroShowsErrorAndIgnoresKeysUntilClear()
        {
            // The 7 typed after the error is dropped, so the display stays ERROR until Clear.
            var vm = Press("5 / 0 = 7");
            Assert.Equal("ERROR", vm.DisplayString.Value);

            vm.ClearCommand.Execute();
            Assert.Equal("0", vm.DisplayString.Value);
            vm.NumberCommand.Execute("7");
            Assert.Equal("7", vm.DisplayString.Value);
        }

        [Fact]
        public void FormatsGroupsAndCutsToTenDigits()
        {
            Assert.Equal("1,234,567.5", Press("1234567.5").DisplayString.Value);
            // Ten digits, counting the leading zero.
            Assert.Equal("0.333333333", Press("1 / 3 =").DisplayString.Value);
        }

        [Fact]
        public void LargeResultKeepsItsWholeExponent()
        {
            // 99,999,999,990 has eleven digits, so it is shown in exponent form, and the ten-digit
            // cut must not drop the three-digit exponent.
            Assert.EndsWith("E+011", Press("9999999999 * 10 =").DisplayString.Value);
        }

        [Fact]
        public void RootOfNegativeShowsError()
        {
            var vm = Press("4");
            // Negating first makes the root's argument -4.
            vm.NegativeCommand.Execute();
            vm.RootCommand.Execute();
            Assert.Equal("ERROR", vm.DisplayString.Value);
        }
    }
}
