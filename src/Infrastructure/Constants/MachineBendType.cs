namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Constants
{
    /// <summary>
    /// How a machine bends: Type1 with tools from its tool list, Type2 without tools.
    /// </summary>
    public enum MachineBendType
    {
        Type1 = 1,
        Type2 = 2
    }
}
