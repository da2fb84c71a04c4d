using log4net;

namespace UnattendUtils
{
    /// <summary>
    /// Holds the log4net logger used by the library.
    /// </summary>
    public class LogWrapper
    {
        public static readonly ILog Logger = LogManager.GetLogger(typeof(LogWrapper));
    }
}
