namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants
{
    /// <summary>
    /// The built-in sheet attributes. Every value but None needs a stored attribute definition.
    /// </summary>
    public enum MelradexAttributeDefinitionType
    {
        None = 0,
        Coating = 1,
        FoilType = 2,
        IsGraphicalSurfaceScratchfree = 3
    }
}
