using System.Globalization;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Shared.Cad.Common.Localization
{
    /// <summary>
    /// Gives the texts of messages. No message tables ship with the module, so every message is
    /// its fallback text, formatted with the arguments.
    /// </summary>
    public class LocalizationProvider : ILocalization
    {
        #region Public Properties

        /// <summary>
        /// The provider in use.
        /// </summary>
        public static LocalizationProvider Current { get; } = new LocalizationProvider();

        #endregion

        #region Public Methods

        /// <summary>
        /// The text of the message: the fallback text, with the arguments filled in.
        /// </summary>
        public string GetLocalizedMelradexMessage(int messageId, string defaultText, params object[] args)
        {
            return args == null || args.Length == 0 ? defaultText : string.Format(CultureInfo.CurrentCulture, defaultText, args);
        }

        #endregion
    }
}
