// Stand-in for the platform's trace and assert library (Ixvera.Proglibs.Dus): traces go to
// standard error, a failed assert or a fatal error throws.
using System;
using System.Diagnostics;

namespace Ixvera.Proglibs.Dus
{
    public static class Dus
    {
        /// <summary>Traces the name of the calling method.</summary>
        public static void Trace()
        {
            Trace(new StackFrame(1).GetMethod()?.Name);
        }

        public static void Trace(string message)
        {
            Console.Error.WriteLine("[trace] " + message);
        }

        public static void Trace2(string message)
        {
            Console.Error.WriteLine("[trace2] " + message);
        }

        public static void Assert(bool condition)
        {
            Assert(condition, "Assertion failed");
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException(message);
            }
        }

        public static void Fatal(string message)
        {
            throw new InvalidOperationException("Fatal: " + message);
        }
    }
}
