namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// One row of a machine bending's production radius table: the production radius for an
    /// inclusive angle.
    /// </summary>
    public interface IMachineBendingProductionRadius : ISheetMetalData
    {
        /// <summary>
        /// Gets or sets the machine bending the row belongs to; null is ignored.
        /// </summary>
        IMachineBending MachineBending { get; set; }

        /// <summary>
        /// Gets or sets the inclusive angle.
        /// </summary>
        double InclusiveAngle { get; set; }

        /// <summary>
        /// Gets or sets the production radius.
        /// </summary>
        double ProductionRadius { get; set; }

        /// <summary>
        /// Creates a copy of the values; Id and machine bending are not copied.
        /// </summary>
        IMachineBendingProductionRadius Copy();
    }
}
