namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// One measurement of a tool group bending: the production radius and shortening for an
    /// inclusive angle.
    /// </summary>
    public interface IToolGroupBendingMeasurements : ISheetMetalData
    {
        /// <summary>
        /// Gets or sets the tool group bending the measurement belongs to; null is ignored.
        /// </summary>
        IToolGroupBending ToolGroupBending { get; set; }

        /// <summary>
        /// Gets or sets the inclusive angle.
        /// </summary>
        double InclusiveAngle { get; set; }

        /// <summary>
        /// Gets or sets the production radius.
        /// </summary>
        double ProductionRadius { get; set; }

        /// <summary>
        /// Gets or sets the shortening.
        /// </summary>
        double Shortening { get; set; }

        /// <summary>
        /// Gets whether this is a hem measurement, that is, its inclusive angle is zero.
        /// </summary>
        bool IsHemMeasurement { get; }

        /// <summary>
        /// Creates a copy of the measured values; Id and tool group bending are not copied.
        /// </summary>
        IToolGroupBendingMeasurements Copy();
    }
}
