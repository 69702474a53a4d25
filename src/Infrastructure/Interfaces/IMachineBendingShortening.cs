namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// One row of a machine bending's shortening table: the shortening for an inclusive angle and a
    /// radius.
    /// </summary>
    public interface IMachineBendingShortening : ISheetMetalData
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
        /// Gets or sets the radius.
        /// </summary>
        double Radius { get; set; }

        /// <summary>
        /// Gets or sets the shortening, or null when none is given.
        /// </summary>
        double? Shortening { get; set; }

        /// <summary>
        /// Creates a copy of the values; Id and machine bending are not copied.
        /// </summary>
        IMachineBendingShortening Copy();
    }
}
