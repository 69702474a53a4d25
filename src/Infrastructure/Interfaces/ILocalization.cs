namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// Supplies the localized texts of the messages the data model reports.
    /// </summary>
    public interface ILocalization
    {
        /// <summary>
        /// Returns the localized text of the message with the given id, or the default text when
        /// none is found, formatted with the arguments.
        /// </summary>
        string GetLocalizedMelradexMessage(int messageId, string defaultText, params object[] args);
    }
}
