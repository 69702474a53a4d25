using System;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants
{
    /// <summary>
    /// Unit systems a sheet, formula or table is meant for.
    /// </summary>
    [Flags]
    public enum UnitSystemFlags
    {
        None = 0,
        Metric = 1,
        Inch = 2,
        Both = Metric | Inch
    }
}
