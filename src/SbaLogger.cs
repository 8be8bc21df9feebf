/*
 * One shared instance writes each message as a single Trace line with its level as the category,
 * so the line reads like "Warning: text" and where it goes depends on the listeners configured for
 * Trace. The Exception overloads log the exception's full ToString text, stack trace included, at
 * Verbose or Error.
 */
using System;
using System.Diagnostics;

namespace Intel.SBA.Utils
{
    /// <summary>
    /// The library's log: each call writes one line, tagged with its level, through Trace.
    /// </summary>
    public sealed class SbaLogger
    {
        public static readonly SbaLogger Instance = new SbaLogger();

        private SbaLogger()
        {
        }

        public void Warning(string message)
        {
            Trace.WriteLine(message, "Warning");
        }

        public void Verbose(string message)
        {
            Trace.WriteLine(message, "Verbose");
        }

        public void Verbose(Exception exception)
        {
            Verbose(exception.ToString());
        }

        public void Error(string message)
        {
            Trace.WriteLine(message, "Error");
        }

        public void Error(Exception exception)
        {
            Error(exception.ToString());
        }

        public void SupportInfo(string message)
        {
            Trace.WriteLine(message, "SupportInfo");
        }
    }
}
