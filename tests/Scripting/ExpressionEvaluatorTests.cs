/*
 * Checks the expression evaluator end to end. Each test fills its Variables and Methods
 * collections and compares Evaluate results against values worked out by hand, fractional ones to
 * ten decimal places. Other tests check that bad expressions and duplicate or malformed
 * registrations throw ExpressionException. The last test checks that the Python parameter-provider
 * attribute splits a declaration string into parallel name and type arrays.
 */
using System;
using RALDAREN.Scripting.Expression;
using RALDAREN.Scripting.Python;
using Xunit;

namespace RALDAREN.Scripting.Tests
{
    public class ExpressionEvaluatorTests
    {
        [Fact]
        public void EvaluatesWithVariablesAndRegisteredMethods()
        {
            ExpressionEvaluator evaluator = new ExpressionEvaluator();
            // The name is padded with spaces, yet later expressions refer to it as gain and Gain,
            // so these assertions rely on the key being trimmed.
            evaluator.Variables.Add(" gain ", 4);
            evaluator.Variables.Add("fs", 245.76);
            evaluator.Variables.Add("x", 1);
            evaluator.Variables.Add("neg", -2);
            // Math.Max is registered through a typed delegate; max(2, 5) below calls it and yields
            // 5.
            evaluator.Methods.Add("max", new Func<double, double, double>(Math.Max));

            Assert.Equal(14, evaluator.Evaluate("2 + 3 * 4"));
            Assert.Equal(20, evaluator.Evaluate("(2 + 3) * 4"));
            // Powers group left to right: (2^3)^2 is 64, whereas right grouping would give 2^9 =
            // 512.
            Assert.Equal(64, evaluator.Evaluate("2^3^2"));
            Assert.Equal(7, evaluator.Evaluate("5 - -2"));
            Assert.Equal(-0.5, evaluator.Evaluate("1 / -2"));
            // gain * 3 is 12 and max(2, 5) is 5, giving 17.
            Assert.Equal(17, evaluator.Evaluate("gain * 3 + max(2, 5)"));
            Assert.Equal(2, evaluator.Evaluate("max(x, 2)"));

            // A binary + or - is not taken for the sign of the number after it.
            Assert.Equal(3, evaluator.Evaluate("1+8/4"));
            Assert.Equal(3, evaluator.Evaluate("1 +8/4"));
            Assert.Equal(26, evaluator.Evaluate("2*3+4*5"));
            Assert.Equal(-1, evaluator.Evaluate("3-2^2"));
            // fs/4 is 61.44, plus 1 gives 62.44; the third argument sets the comparison precision
            // to ten decimal places.
            Assert.Equal(62.44, evaluator.Evaluate("1 + fs/4"), 10);
            Assert.Equal(3, evaluator.Evaluate("10-4-3"));
            Assert.Equal(2, evaluator.Evaluate("-3+5"));
            Assert.Equal(-6, evaluator.Evaluate("2*-3"));
            Assert.Equal(6, evaluator.Evaluate("3*+2"));
            // Exponent notation is read as part of the number: 1e-3 * 2 is 0.002, plus 1 gives
            // 1.002.
            Assert.Equal(1.002, evaluator.Evaluate("1e-3*2+1"), 10);

            // An operand next to a tighter operator waits for it, and one level reduces left to right.
            Assert.Equal(65.44, evaluator.Evaluate("fs/4 + 2*(3-1)"), 10);
            Assert.Equal(15, evaluator.Evaluate("1 + 2*(3+4)"));
            Assert.Equal(9, evaluator.Evaluate("1 + 2*max(3,4)"));
            Assert.Equal(7, evaluator.Evaluate("max(1,2)*3 + 1"));
            Assert.Equal(-5, evaluator.Evaluate("max(1,2)*-3+1"));
            Assert.Equal(12, evaluator.Evaluate("max(1,2)^2*3"));
            Assert.Equal(18, evaluator.Evaluate("2*3^(1+1)"));
            Assert.Equal(1, evaluator.Evaluate("10-4-3-2"));
            Assert.Equal(-8, evaluator.Evaluate("1 - 2 - 3 - 4"));
            Assert.Equal(1, evaluator.Evaluate("100/10/5/2"));
            // Left grouping gives 2^1 = 2, then 2^3 = 8, then 8^2 = 64; right grouping would give
            // 2.
            Assert.Equal(64, evaluator.Evaluate("2^1^3^2"));

            // A negative base after a minus keeps its sign until the power is taken.
            Assert.Equal(-3, evaluator.Evaluate("1-(-2)^2"));
            Assert.Equal(-3, evaluator.Evaluate("1 - neg^2"));

            // Names match without regard to case.
            Assert.Equal(10, evaluator.Evaluate("Gain + MAX(x, 6)"));
        }

        [Fact]
        public void BadInputGivesExpressionException()
        {
            ExpressionEvaluator evaluator = new ExpressionEvaluator();
            evaluator.Variables.Add("x", 1);

            // An unknown variable and a dangling operator fail at evaluation, while a reused
            // variable name, a name starting with a digit and a repeated method name fail when
            // added.
            Assert.Throws<ExpressionException>(() => evaluator.Evaluate("y + 1"));
            Assert.Throws<ExpressionException>(() => evaluator.Evaluate("2 +"));
            Assert.Throws<ExpressionException>(() => evaluator.Variables.Add("x", 2));
            Assert.Throws<ExpressionException>(() => evaluator.Variables.Add("2x", 2));
            evaluator.Methods.Add("f", new Func<double, double>(Math.Abs));
            Assert.Throws<ExpressionException>(() => evaluator.Methods.Add("f", new Func<double, double>(Math.Abs)));
        }

        [Fact]
        public void ParameterProviderAttributeParsesNamesAndTypes()
        {
            // Spacing around colons and commas varies on purpose; the expected arrays show each
            // part is trimmed and both arrays keep the declaration order.
            PythonParameterProviderAttribute attribute = new PythonParameterProviderAttribute("address : int,values: byte[] , label :string");

            Assert.Equal(new[] { "address", "values", "label" }, attribute.Names);
            Assert.Equal(new[] { "int", "byte[]", "string" }, attribute.Types);
        }
    }
}
