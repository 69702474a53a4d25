/*
 * The values are powers of two, so foil kinds combine bitwise, and None is zero and matches no
 * flag.
 */
using System;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants
{
    /// <summary>
    /// Protective foil on a sheet.
    /// </summary>
    [Flags]
    public enum FoilType
    {
        None = 0,
        OneSided = 1,
        BothSided = 2,
        EjectionOneSided = 4,
        EjectionBothSided = 8,
        PunchingOneSided = 16,
        PunchingBothSided = 32
    }
}
