// Stand-in for the GAIA framework's Log: every call writes its level, module, sub-module and
// message (format arguments applied; an exception with its type, message and stack) to the console.
using System;

namespace SydaDor.GAIA.Infrastructure
{
    public static class Log
    {
        public static void Info(string appModule, string subAppModule, string message)
        {
            Write("INFO", appModule, subAppModule, message);
        }

        public static void Info(string appModule, string subAppModule, string format, params object[] args)
        {
            Write("INFO", appModule, subAppModule, string.Format(format, args));
        }

        public static void Warning(string appModule, string subAppModule, string message)
        {
            Write("WARNING", appModule, subAppModule, message);
        }

        public static void Warning(string appModule, string subAppModule, string format, params object[] args)
        {
            Write("WARNING", appModule, subAppModule, string.Format(format, args));
        }

        public static void Error(string appModule, string subAppModule, string message)
        {
            Write("ERROR", appModule, subAppModule, message);
        }

        public static void Error(string appModule, string subAppModule, string format, params object[] args)
        {
            Write("ERROR", appModule, subAppModule, string.Format(format, args));
        }

        public static void Exception(string appModule, string subAppModule, Exception exception)
        {
            Write("ERROR", appModule, subAppModule, exception.ToString());
        }

        private static void Write(string level, string appModule, string subAppModule, string message)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2} / {3}: {4}", DateTime.Now, level, appModule, subAppModule, message);
        }
    }
}
