// Stand-in for the host library's logger: writes to the console.
using System;

namespace PanaceaLib
{
    public class Logger
    {
        public static void Debug(object sender, string message, Exception exception)
        {
            Console.WriteLine("[debug] {0}: {1}{2}", sender, message, exception == null ? "" : " " + exception.Message);
        }

        public void Error(object sender, string message)
        {
            Console.Error.WriteLine("[error] {0}: {1}", sender, message);
        }
    }

    public static partial class Utils
    {
        /// <summary>The host application's folder, ending with a separator.</summary>
        public static string Path()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }
    }
}
