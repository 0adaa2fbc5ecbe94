/*
 * Sends log messages to log4net and lets the root threshold be read and changed by name. The
 * constructor loads log4net.config before it builds the name table. Each level method checks
 * whether its level is enabled, writes only then, and returns whether it wrote. GetLogLevel and
 * SetLogLevel work on the repository's root logger, so a change reaches every logger that inherits
 * its level. ILogExtensions adds a Verbose level, which ILog lacks.
 */
using System;
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace ElbeVik
{
    public class Log4NetLogger : ILogger
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private (string, Level)[] _levelData;

        public Log4NetLogger()
        {
            LoadConfiguration();
            InitialiseLevelData();
        }

        private void InitialiseLevelData()
        {
            // Names are lowercase to match the output of GetLogLevel; lookups ignore case, so
            // "Warn" and "WARN" both map to Level.Warn.
            _levelData = new (string, Level)[] 
            {
                ("all", Level.All ),
                ("verbose", Level.Verbose ),
                ("debug", Level.Debug ),
                ("info", Level.Info ),
                ("warn", Level.Warn ),
                ("error", Level.Error ),
                ("fatal", Level.Fatal ),
                ("off", Level.Off )
            };
        }

        private void LoadConfiguration()
        {
            // The relative path resolves against the process's current directory, not the
            // executable's folder.
            XmlConfigurator.Configure(LogManager.GetRepository(), new FileInfo("log4net.config"));
        }

        public string GetLogLevel()
        {
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            Level level = hierarchy.Root.Level;
            // Display names such as "WARN" become "warn", the same form used in the name table.
            string levelName = level.DisplayName.ToLower();
            return levelName;
        }

        public bool SetLogLevel(string levelName)
        {
            // Validation runs first, so MapLevelStringToObject is only reached with a name it can
            // resolve.
            if (!IsValidLogLevel(levelName))
                return false;

            Level level = MapLevelStringToObject(levelName);
            var hierarchy = (Hierarchy)LogManager.GetRepository();
            hierarchy.Root.Level = level;
            // Raising the change event lets repository listeners see the new threshold.
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
            return true;
        }

        private Level MapLevelStringToObject(string levelName)
        {
            for (var n = 0; n < _levelData.Length; n++)
            {
                if (String.Equals(levelName, _levelData[n].Item1, StringComparison.CurrentCultureIgnoreCase))
                {
                    return _levelData[n].Item2;
                }
            }

            // Null means no entry matched the name.
            return null;
        }

        public bool Debug(string text)
        {
            if (!log.IsDebugEnabled)
                return false;

            log.Debug(text);
            return true;
        }

        public bool Error(string text)
        {
            if (!log.IsErrorEnabled)
                return false;

            log.Error(text);
            return true;
        }

        public bool Fatal(string text)
        {
            if (!log.IsFatalEnabled)
                return false;

            log.Fatal(text);
            return true;
        }

        public bool Info(string text)
        {
            if (!log.IsInfoEnabled)
                return false;

            log.Info(text);
            return true;
        }

        public bool Verbose(string text)
        {
            // Verbose ranks below Debug in log4net, so a root level of "debug" suppresses these
            // messages while "verbose" or "all" lets them through.
            if (!log.IsVerboseEnabled())
                return false;

            log.Verbose(text);
            return true;
        }

        public bool Warning(string text)
        {
            if (!log.IsWarnEnabled)
                return false;

            log.Warn(text);
            return true;
        }

        public bool IsValidLogLevel(string levelName)
        {
            if (String.IsNullOrEmpty(levelName))
                return false;

            for (var n = 0; n < _levelData.Length; n++)
            {
                if (String.Equals(levelName, _levelData[n].Item1, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }

    public static class ILogExtensions
    {
        public static void Verbose(this ILog log, string message, Exception exception)
        {
            // The extension class's type is passed as the stack boundary log4net uses to find the
            // calling method.
            log.Logger.Log(MethodBase.GetCurrentMethod().DeclaringType,
                log4net.Core.Level.Verbose, message, exception);
        }

        public static void Verbose(this ILog log, string message)
        {
            log.Verbose(message, null);
        }

        public static bool IsVerboseEnabled(this ILog log)
        {
            return log.Logger.IsEnabledFor(log4net.Core.Level.Verbose);
        }
    }
}
