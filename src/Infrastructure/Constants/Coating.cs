using System;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants
{
    /// <summary>
    /// Coating of a sheet.
    /// </summary>
    [Flags]
    public enum Coating
    {
        None = 0,
        ZE = 1,
        ZF = 2,
        ZI = 4,
        GP = 8,
        VE = 16
    }
}
