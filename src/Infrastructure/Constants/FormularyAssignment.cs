namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants
{
    /// <summary>
    /// What a formula is assigned to. The names of one assignment are aliases with equal values.
    /// </summary>
    public enum FormularyAssignment
    {
        NotAssigned = 0,
        General = 1,
        Material = 2,
        AssignedToMaterial = Material,
        MachineMaterial = 3,
        AssignedToMachine = MachineMaterial,
        ToolGroupCombination = 4,
        AssignedToPunchDieCombination = ToolGroupCombination
    }
}
