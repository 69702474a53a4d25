/*
 * Wraps NCalc for formularies: TryParse only checks syntax, while TryEvalulate builds a fresh
 * expression under the invariant culture, binds the supplied variables through SetParameter and
 * turns any evaluation failure into false with NaN.
 */
using System;
using System.Globalization;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;
using NCalc;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Host
{
    /// <summary>
    /// Evaluates formula texts with NCalc. The variables are radius, inclusiveAngle, thickness and
    /// offset; a variable the formula kind does not get is left undefined.
    /// </summary>
    public class NCalcFormularyEvaluator : IFormularyEvalulator
    {
        public bool TryParse(string formula, out string error)
        {
            var expression = new Expression(formula);
            // An empty message marks success, so the return value rests on the message length
            // alone.
            error = expression.HasErrors() ? expression.Error.Message : string.Empty;
            return error.Length == 0;
        }

        public bool TryEvalulate(string formula, double? radius, double? inclusiveAngle, double thickness, double? offset, out double result)
        {
            var expression = new Expression(formula, CultureInfo.InvariantCulture);
            SetParameter(expression, "radius", radius);
            SetParameter(expression, "inclusiveAngle", inclusiveAngle);
            SetParameter(expression, "thickness", thickness);
            SetParameter(expression, "offset", offset);

            try
            {
                // Evaluate returns an object, so the invariant-culture conversion handles integer
                // or decimal results alike; a formula that cannot be evaluated or converted throws
                // and lands in the catch.
                result = Convert.ToDouble(expression.Evaluate(), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception)
            {
                result = double.NaN;
                return false;
            }
        }

        private static void SetParameter(Expression expression, string name, double? value)
        {
            // A null value means this formula kind does not receive the variable, so it stays
            // unbound instead of being set to zero.
            if (value.HasValue)
            {
                expression.Parameters[name] = value.Value;
            }
        }
    }
}
