/*
 * Writes timestamped entry and exit lines for methods to System.Diagnostics.Trace. Entry() finds
 * its caller on the stack, takes a UTC start time and writes the entry line when that is enabled.
 * It returns a scope whose Dispose writes the exit line with the elapsed milliseconds, so a caller
 * wraps its body in a using block.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace MinoTia.Tracing
{
    /// <summary>
    /// Entry and exit tracing through System.Diagnostics.Trace. The App.config settings
    /// TraceEntry and TraceExit switch it on.
    /// </summary>
    public static class IWTrace
    {
        /// <summary>
        /// Read once at type initialization; a missing or unparseable setting counts as false, and
        /// later config changes go unseen.
        /// </summary>
        public static bool IsEntryEnabled { get; } = Setting("TraceEntry");
        public static bool IsExitEnabled { get; } = Setting("TraceExit");

        public static void Entry(MethodBase method, DateTime start)
        {
            Trace.WriteLine(string.Format("{0:O} > {1}.{2}", start, method.DeclaringType, method.Name));
        }

        public static void Exit(MethodBase method, DateTime end, DateTime start)
        {
            Trace.WriteLine(string.Format("{0:O} < {1}.{2} ({3} ms)", end, method.DeclaringType, method.Name, (end - start).TotalMilliseconds));
        }

        /// <summary>Traces the calling method's entry now and its exit when disposed.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDisposable Entry()
        {
            // Frame 1 is the caller of Entry; NoInlining keeps Entry in its own frame so that
            // index holds.
            MethodBase method = new StackFrame(1).GetMethod();
            DateTime start = DateTime.UtcNow;
            if (IsEntryEnabled)
                Entry(method, start);
            return new ExitScope(method, start);
        }

        private static bool Setting(string key)
        {
            bool value;
            return bool.TryParse(ConfigurationManager.AppSettings[key], out value) && value;
        }

        private sealed class ExitScope : IDisposable
        {
            private readonly MethodBase method;
            private readonly DateTime start;

            public ExitScope(MethodBase method, DateTime start) { this.method = method; this.start = start; }

            public void Dispose()
            {
                // The exit setting is checked at dispose time, apart from the entry setting, so
                // either line can be traced alone.
                if (IsExitEnabled)
                    Exit(method, DateTime.UtcNow, start);
            }
        }
    }
}
