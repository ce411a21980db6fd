/*
 * Sets up log4net once, on first use, with BasicConfigurator writing to the console, then writes
 * Info and Error lines as title：content.
 */
using log4net;
using log4net.Config;

namespace MyLog4Net
{
    /// <summary>
    /// 日志（log4net，输出到控制台）
    /// </summary>
    public static class MyLogHelper
    {
        /// <summary>
        /// The static initializer runs InitLog before the first Info or Error call.
        /// </summary>
        private static readonly ILog log = InitLog();

        private static ILog InitLog()
        {
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(MyLogHelper).Assembly));
            return LogManager.GetLogger(typeof(MyLogHelper));
        }

        public static void Info(string title, string content) { log.Info(title + "：" + content); }
        public static void Error(string title, string content) { log.Error(title + "：" + content); }
    }
}
