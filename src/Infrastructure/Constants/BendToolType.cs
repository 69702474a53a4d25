namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants
{
    /// <summary>
    /// Type of a bending tool (piston or die).
    /// </summary>
    public enum BendToolType
    {
        Type1 = 1,
        Type2 = 2,
        Type3 = 3,
        Type4 = 4,
        Type5 = 5,
        Type6 = 6
    }
}
