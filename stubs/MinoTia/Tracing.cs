// Stand-in for the MinoTia tracing library (not served): entries, exits, messages and exceptions
// go to System.Diagnostics.Trace; the "MinoTia.Tracing" switch (config) turns method tracing on.
using System;
using System.Diagnostics;
using System.Reflection;

namespace MinoTia.Tracing
{
    public static class IWTrace
    {
        static readonly BooleanSwitch methods = new BooleanSwitch("MinoTia.Tracing", "Method entry and exit tracing");

        public static bool IsEntryEnabled { get { return methods.Enabled; } }
        public static bool IsExitEnabled { get { return methods.Enabled; } }

        public static void Entry(MethodBase method, DateTime start)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("{0:o} enter {1}.{2}", start, method.DeclaringType, method.Name));
        }

        public static void Exit(MethodBase method, DateTime end, DateTime start)
        {
            System.Diagnostics.Trace.WriteLine(string.Format("{0:o} exit {1}.{2} after {3} ms", end, method.DeclaringType, method.Name, (end - start).TotalMilliseconds));
        }

        /// <summary>Traces the calling method, when method tracing is on.</summary>
        public static void Trace()
        {
            if (IsEntryEnabled)
            {
                var method = new StackFrame(1).GetMethod();
                System.Diagnostics.Trace.WriteLine(string.Format("{0:o} in {1}.{2}", DateTime.UtcNow, method.DeclaringType, method.Name));
            }
        }

        /// <summary>Traces the entry now, when method tracing is on.</summary>
        public static void Entry(MethodBase method)
        {
            if (IsEntryEnabled)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0:o} enter {1}.{2}", DateTime.UtcNow, method.DeclaringType, method.Name));
            }
        }

        /// <summary>Traces the exit now, when method tracing is on.</summary>
        public static void Exit(MethodBase method)
        {
            if (IsExitEnabled)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("{0:o} exit {1}.{2}", DateTime.UtcNow, method.DeclaringType, method.Name));
            }
        }
    }

    public static class Tracer
    {
        public static void EnterMethod()
        {
            if (IWTrace.IsEntryEnabled)
            {
                IWTrace.Entry(new StackFrame(1).GetMethod(), DateTime.UtcNow);
            }
        }

        /// <summary>Traces the exit of the calling method when disposed.</summary>
        public static IDisposable AutoTracer()
        {
            return new Exit(new StackFrame(1).GetMethod());
        }

        public static void TraceException(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }

        public static void TraceMessage(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }

        class Exit : IDisposable
        {
            readonly MethodBase method;
            readonly DateTime start = DateTime.UtcNow;

            public Exit(MethodBase method)
            {
                this.method = method;
            }

            public void Dispose()
            {
                if (IWTrace.IsExitEnabled)
                {
                    IWTrace.Exit(method, DateTime.UtcNow, start);
                }
            }
        }
    }
}
