// Stand-in for Prism 5's Microsoft.Practices.Prism.Logging (Prism is not served by any registry
// here). Only the members the module calls.
namespace Microsoft.Practices.Prism.Logging
{
    /// <summary>
    /// Kind of a log message.
    /// </summary>
    public enum Category
    {
        Debug,
        Exception,
        Info,
        Warn
    }

    /// <summary>
    /// Priority of a log message.
    /// </summary>
    public enum Priority
    {
        None,
        High,
        Medium,
        Low
    }

    /// <summary>
    /// The logger a host hands to its modules.
    /// </summary>
    public interface ILoggerFacade
    {
        /// <summary>
        /// Writes a message with its category and priority.
        /// </summary>
        void Log(string message, Category category, Priority priority);
    }
}
