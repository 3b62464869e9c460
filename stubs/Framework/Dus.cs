// Stand-in for the host framework's trace library (Ixvera.Proglibs.Dus): traces go to the console.
using System;
using System.Runtime.CompilerServices;

namespace Ixvera.Proglibs.Dus
{
    public static class Dus
    {
        public static void Trace2(string message, [CallerFilePath] string file = "", [CallerMemberName] string member = "")
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + System.IO.Path.GetFileNameWithoutExtension(file) + "." + member + ": " + message);
        }

        public static void FatalException(Exception ex, [CallerMemberName] string member = "")
        {
            Console.Error.WriteLine("FATAL in " + member + ": " + ex);
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                throw new InvalidOperationException("Assert failed: " + message);
            }
        }
    }
}
