/*
 * Writes log messages straight to the console with every level always enabled. Each line starts
 * with tabs, then the level name, then the local time. Each public level method picks an indent
 * depth and passes the text through two LogMessage overloads: the instance one stamps the time and
 * the static one builds and prints the line.
 */
using System;

namespace ElbeVik
{
    public class ConsoleLogger : ILogger
    {
        public bool Debug(string text)
        {
            const int indentLevel = 3;
            LogMessage("DEBUG", text, indentLevel);
            return true;
        }

        public bool Error(string text)
        {
            const int indentLevel = 1;
            LogMessage("ERROR", text, indentLevel);
            return true;
        }

        public bool Fatal(string text)
        {
            const int indentLevel = 1;
            LogMessage("FATAL", text, indentLevel);
            return true;
        }

        public bool Info(string text)
        {
            const int indentLevel = 2;
            LogMessage("INFO", text, indentLevel);
            return true;
        }

        public bool Verbose(string text)
        {
            const int indentLevel = 3;
            LogMessage("VERBOSE", text, indentLevel);
            return true;
        }

        public bool Warning(string text)
        {
            const int indentLevel = 2;
            LogMessage("WARNING", text, indentLevel);
            return true;
        }

        public bool IsValidLogLevel(string levelText)
        {
            return true; // All levels are enabled
        }

        private void LogMessage(string type, string text, int indentLevel = 1)
        {
            LogMessage(GetFormattedTime(), type, text, indentLevel);
        }

        private string GetFormattedTime()
        {
            var time = DateTime.Now;
            // 24-hour clock with milliseconds, e.g. 09:05:03.042.
            String m = "{0:HH:mm:ss.fff}";
            String s = String.Format(m, time);
            return s;
        }

        private static void LogMessage(string time, string type, string text, int indentLevel)
        {
            // One tab for ERROR and FATAL, two for INFO and WARNING, three for DEBUG and VERBOSE;
            // e.g. Info("x") at 14:03:07.125 prints two tabs then "INFO: 14:03:07.125: x".
            var indent = new string('\t', indentLevel);
            Console.WriteLine(indent + type + ": " + time + ": " + text);
        }

        /// <summary>
        /// The level can't be read or changed here: GetLogLevel gives an empty string and
        /// SetLogLevel always reports false.
        /// </summary>
        public string GetLogLevel()
        {
            return string.Empty;
        }

        public bool SetLogLevel(string levelName)
        {
            return false;
        }
    }
}
