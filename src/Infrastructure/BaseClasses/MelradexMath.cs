using System;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.BaseClasses
{
    /// <summary>
    /// Bending calculations.
    /// </summary>
    public static class MelradexMath
    {
        #region Public Methods

        /// <summary>
        /// The DIN shortening with the neutral axis at half the thickness (correction factor 1):
        /// up to 90 degrees (pi - a)(r + t/2) - 2(r + t), up to and including 165 degrees (as in
        /// the DIN formula) the leg setback uses tan of half the bend, above that 0. The inclusive
        /// angle is in degrees.
        /// </summary>
        public static double GetShorteningForNeutralAxis(double inclusiveAngle, double radius, double thickness)
        {
            var bend = Math.PI - (inclusiveAngle * Math.PI / 180);
            var arc = bend * (radius + (thickness / 2));

            if (inclusiveAngle <= 90)
            {
                return arc - 2 * (radius + thickness);
            }

            return inclusiveAngle < 165 + Precisions.PrecisionDoubleType ? arc - 2 * (radius + thickness) * Math.Tan(bend / 2) : 0;
        }

        #endregion
    }
}
