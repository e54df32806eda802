/*
 * Gives fo-dicom's logging interface a manager that returns a new DebugLogLogger for each request,
 * whatever name is passed. Each level method forwards to Log, which builds a header from the first
 * three letters of the level name and the current managed thread id and then formats the message
 * with its arguments.
 */
using System.Runtime.CompilerServices;
using System;
using System.Text.RegularExpressions;
using System.Diagnostics;
using FellowOakDicom.Log;
using System.Threading;

namespace FellowOakDicomAPIWrapper
{
    class DebugLogManager : ILogManager
    {
        public ILogger GetLogger(string name)
        {
            return new DebugLogLogger();
        }
    }

    class DebugLogLogger : ILogger
    {
        public void Debug(string msg, params object[] args)
        {
            Log(LogLevel.Debug, msg, args);
        }

        public void Error(string msg, params object[] args)
        {
            Log(LogLevel.Error, msg, args);
        }

        public void Fatal(string msg, params object[] args)
        {
            Log(LogLevel.Fatal, msg, args);
        }

        public void Info(string msg, params object[] args)
        {
            Log(LogLevel.Info, msg, args);
        }

        public void Log(LogLevel level, string msg, params object[] args)
        {
            // Example: Warning gives "War", and thread 7 is left-padded to "  7".
            string strLvl = level.ToString().Substring(0, 3);
            string strThreadID = Thread.CurrentThread.ManagedThreadId.ToString().PadLeft(3, ' ');
            string strFullHeader = strLvl + " Thread: " + strThreadID + " - ";

            if (args.Length > 0)
            {
                int matchNumber = 0;
                // Each braced placeholder, named or not, becomes a positional one in order of
                // appearance, so "Opened {file} in {ms}" turns into "Opened {0} in {1}" before
                // string.Format runs.
                msg = Regex.Replace(msg, "\\{(.+?)}", m => Replacement(m.Captures[0].Value, matchNumber++));

                strFullHeader += string.Format(msg, args);
            }
            else
                strFullHeader += msg;
        }

        public void Warn(string msg, params object[] args)
        {
            Log(LogLevel.Warning, msg, args);
        }

        private static string Replacement(string s, int i)
        {
            // The doubled braces are escapes, so index 2 yields the text {2}.
            return string.Format("{{{0:D}}}", i);
        }
    }
}
