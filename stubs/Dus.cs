// Stand-in for the maker's program library Ixvera.Proglibs.Dus (traces, syslog, fatal errors and
// asserts). Like the real library it is compiled into the module's own assembly, so each line it
// writes starts with that module's Defines.ModuleName. Traces go to standard output, the rest to
// standard error. Where the real library aborts the process, Fatal throws, so that the caller's
// flow stops there and a host or a test sees it.
using System;
using System.IO;

namespace Ixvera.Proglibs.Dus
{
    public static class Dus
    {
        public static void Trace1(string message)
        {
            Write(Console.Out, "TRACE1", message);
        }

        public static void Trace2(string message)
        {
            Write(Console.Out, "TRACE2", message);
        }

        public static void Trace3(string message)
        {
            Write(Console.Out, "TRACE3", message);
        }

        public static void SyslogMessage(string message)
        {
            Write(Console.Error, "SYSLOG", message);
        }

        public static void Fatal(string message)
        {
            Abort(message, null);
        }

        public static void FatalException(Exception e)
        {
            Abort(e.ToString(), e);
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Fatal(message);
            }
        }

        private static void Abort(string message, Exception cause)
        {
            Write(Console.Error, "FATAL", message);
            throw new Exception(Defines.ModuleName + " fatal: " + (cause == null ? message : cause.Message), cause);
        }

        private static void Write(TextWriter writer, string level, string message)
        {
            writer.WriteLine(Defines.ModuleName + " " + level + ": " + message);
        }
    }
}
