/*
 * Routes the messager's log output to the shared Log facility under one fixed application module,
 * Constants.LogAppModule, with the caller naming only the sub-module. Every Error, Exception, Info
 * and Warning overload wraps its call in an empty catch, so a failing logger cannot throw into the
 * sending, parsing or syncing loops that call it. Debug stands apart and writes straight to the
 * console.
 */
using System;
using System.Threading;
using SydaDor.GAIA.Infrastructure;

namespace SydaDor.GAIA.Service.Messager.Lib
{
    public class LogHelper
    {
        public static void Error(string subAppModule, string message)
        {
            try
            {
                Log.Error(Constants.LogAppModule, subAppModule, message);
            }
            catch
            {

            }
        }

        /// <summary>
        /// The format and args go to Log.Error as they are, so any exception from that call,
        /// whatever its cause, ends in the empty catch.
        /// </summary>
        public static void Error(string subAppModule, string format, params object[] args)
        {
            try
            {
                Log.Error(Constants.LogAppModule, subAppModule, format, args);
            }
            catch
            {

            }
        }

        public static void Exception(string subAppModule, Exception exception)
        {
            try
            {
                Log.Exception(Constants.LogAppModule, subAppModule, exception);
            }
            catch
            {

            }
        }

        public static void Info(string subAppModule, string message)
        {
            try
            {
                Log.Info(Constants.LogAppModule, subAppModule, message);
            }
            catch
            {

            }
        }

        public static void Info(string subAppModule, string format, params object[] args)
        {
            try
            {
                Log.Info(Constants.LogAppModule, subAppModule, format, args);
            }
            catch
            {

            }
        }

        public static void Warning(string subAppModule, string message)
        {
            try
            {
                Log.Warning(Constants.LogAppModule, subAppModule, message);
            }
            catch
            {

            }
        }

        public static void Warning(string subAppModule, string format, params object[] args)
        {
            try
            {
                Log.Warning(Constants.LogAppModule, subAppModule, format, args);
            }
            catch
            {

            }
        }
        /// <summary>
        ///     用来测试
        /// </summary>
        /// <param name="message"></param>
        public static void Debug(string message)
        {
            // The first line is the current thread's name (empty if the thread is unnamed) and the
            // local time, so output from several worker threads can be told apart; unlike the
            // other members, this one has no try/catch.
            Console.WriteLine(string.Format("{0}    {1}", Thread.CurrentThread.Name, DateTime.Now));
            Console.WriteLine(message);
        }
    }
}
