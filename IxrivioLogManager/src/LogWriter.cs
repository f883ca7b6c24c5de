/*
 * Gives the program static error, warning, info and debug logging through one log4net logger. The
 * static constructor runs once before first use. It configures log4net from a file next to the
 * assembly if nothing has configured it yet, then fetches the logger. Every write method checks
 * the shared logger field first.
 */
using System;
using System.Reflection;
using System.IO;
using log4net.Config;
using log4net;

namespace IxrivioLogManager
{  
        public static class LogWriter
        {
            /// <summary>
            /// Stays null if setup throws, since the constructor swallows every exception; the
            /// write methods then drop each message instead of failing.
            /// </summary>
            static ILog log;
            static object lockObject;

            static LogWriter()
            {
                lockObject = new object();
                try
                {
                    lock (lockObject)
                    {
                        if (log == null)
                        {
                            // The configuration file is only loaded when the default repository is
                            // not yet configured; otherwise the logger writes through the
                            // configuration that other code in the process set up.
                            if (!log4net.LogManager.GetRepository().Configured)
                            {
                                // The config file is looked up in the directory holding this
                                // assembly, not the working directory.
                                string assemblyDirectory = Path.GetDirectoryName(Assembly.GetAssembly(typeof(LogWriter)).Location);
                                FileInfo cfg = new FileInfo(assemblyDirectory + 
                                    "\\QuaveToNet4.dll.config");
                                if (!cfg.Exists)
                                    throw new FileLoadException(string.Format("The configuration file {0} does not exist",cfg));
                                XmlConfigurator.Configure(cfg);
                            }
                            // GetCurrentMethod here is the static constructor, so the logger is
                            // named after the LogWriter type.
                            log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
                        }
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Hands both the message and the exception to log4net at error level.
            /// </summary>
            public static void LogException(string message, Exception ex)
            {
                if (log != null)
                    log.Error(message, ex);
                
            }
            public static void LogWarning(string message)
            {
                if (log != null)
                    log.Warn(message);
            }
            public static void LogInfo(string message)
            {
                if (log != null)
                    log.Info(message);
            }      
            public static void LogDebug(string message)
            {
                if (log != null)
                    log.Debug(message);
            }
        }
  
}
