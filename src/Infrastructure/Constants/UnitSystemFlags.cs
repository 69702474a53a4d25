using System;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants
{
    /// <summary>
    /// Unit systems a sheet, formula or table is meant for. The names of one unit system are
    /// aliases with equal values.
    /// </summary>
    [Flags]
    public enum UnitSystemFlags
    {
        None = 0,
        Undefined = None,
        Metric = 1,
        SI = Metric,
        UnitSystemSi = Metric,
        Inch = 2,
        Imperial = Inch,
        US = Inch,
        UnitSystemI = Inch,
        Both = Metric | Inch
    }
}
