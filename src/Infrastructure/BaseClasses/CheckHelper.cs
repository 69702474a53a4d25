using System;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.BaseClasses
{
    /// <summary>
    /// Checks on values entered by the user.
    /// </summary>
    public static class CheckHelper
    {
        #region Public Methods

        /// <summary>
        /// True when the values differ by less than the precision.
        /// </summary>
        public static bool AreValuesEqual(double first, double second, double precision)
        {
            return Math.Abs(first - second) < precision;
        }

        /// <summary>
        /// True when the value is greater than zero; otherwise false with an error message.
        /// </summary>
        public static bool CheckValueIsPositive(double value, out string errorMessage)
        {
            errorMessage = value > 0 ? string.Empty : "Der Wert muss größer als 0 sein.";
            return value > 0;
        }

        #endregion
    }
}
