namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants
{
    /// <summary>
    /// What a formula is assigned to.
    /// </summary>
    public enum FormularyAssignment
    {
        NotAssigned = 0,
        General = 1,
        Material = 2,
        MachineMaterial = 3,
        ToolGroupCombination = 4
    }
}
