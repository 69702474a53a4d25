using System;
using Microsoft.Practices.Prism.Logging;

namespace Melradex.Software.Cad.SheetMetal.DataEditor.Host
{
    /// <summary>
    /// Writes the module's log messages to the console.
    /// </summary>
    public class ConsoleLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority)
        {
            Console.Error.WriteLine("{0} [{1}] {2}", category, priority, message);
        }
    }
}
