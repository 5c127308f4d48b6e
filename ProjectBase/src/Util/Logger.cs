using System.Linq;
using log4net;
using log4net.Appender;

namespace ProjectBase.Util
{
    public static class Logger
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(Logger));

        /// <summary>
        /// The configured appender of that name, or null.
        /// </summary>
        public static IAppender GetAppender(string name)
        {
            return Log.Logger.Repository.GetAppenders().FirstOrDefault(a => a.Name == name);
        }
    }
}
