using System.ComponentModel;
using Microsoft.Practices.Prism.Logging;
using Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.Interfaces;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Infrastructure.MockUps
{
    /// <summary>
    /// Tells whether the code runs inside a designer and holds the stand-ins used there instead
    /// of the service locator.
    /// </summary>
    public static class DesignMode
    {
        #region Public Properties

        /// <summary>
        /// True while a designer hosts the code.
        /// </summary>
        public static bool IsInDesignMode => LicenseManager.UsageMode == LicenseUsageMode.Designtime;

        /// <summary>
        /// The repository used in design mode.
        /// </summary>
        public static IRepository Repository { get; set; }

        /// <summary>
        /// The logger used in design mode.
        /// </summary>
        public static ILoggerFacade Logger { get; set; }

        #endregion
    }
}
