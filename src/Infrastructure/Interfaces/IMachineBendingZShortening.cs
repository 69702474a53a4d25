namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// One row of a machine bending's z-shortening table: the z-shortening for an offset.
    /// </summary>
    public interface IMachineBendingZShortening : ISheetMetalData
    {
        /// <summary>
        /// Gets or sets the machine bending the row belongs to; null is ignored.
        /// </summary>
        IMachineBending MachineBending { get; set; }

        /// <summary>
        /// Gets or sets the offset; a value that is not positive is flagged as an error.
        /// </summary>
        double Offset { get; set; }

        /// <summary>
        /// Gets or sets the z-shortening.
        /// </summary>
        double ZShortening { get; set; }

        /// <summary>
        /// Creates a copy of the values; Id and machine bending are not copied.
        /// </summary>
        IMachineBendingZShortening Copy();
    }
}
