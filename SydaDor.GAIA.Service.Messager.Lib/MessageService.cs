/*
 * Runs the messager as five background threads. One runs MessagerProducer.Sync, three run
 * MailTaskHandler.Process and one runs ParserTaskHandler.Process, and all of them can read the
 * shared CanLoop flag. Start initialises the producer and raises the flag before any thread
 * starts. Stop lowers the flag, joins every thread Start created and then forgets them.
 */
using System.Collections.Generic;
using System.Threading;

namespace SydaDor.GAIA.Service.Messager.Lib
{
    /// <summary>
    ///     邮件服务：启动和停止同步、发送和解析线程
    /// </summary>
    public static class MessageService
    {
        private const int MailHandlerCount = 3;
        private static readonly List<Thread> threads = new List<Thread>();
        /// <summary>
        /// Marked volatile so that each worker reads the value last written by Start or Stop rather
        /// than a cached copy.
        /// </summary>
        private static volatile bool canLoop;

        /// <summary>
        ///     各线程循环的条件，Stop 后为 false
        /// </summary>
        public static bool CanLoop
        {
            get { return canLoop; }
        }

        public static void Start()
        {
            MessagerProducer.Init();
            // Set before the threads start, so a loop that tests CanLoop on entry does not exit at
            // once.
            canLoop = true;
            StartThread("MessagerProducer.Sync", MessagerProducer.Sync);
            for (var i = 1; i <= MailHandlerCount; i++)
            {
                StartThread("MailTaskHandler.Process" + i, MailTaskHandler.Process);
            }
            StartThread("ParserTaskHandler.Process", ParserTaskHandler.Process);
        }

        /// <summary>
        ///     Waits until every loop has ended.
        /// </summary>
        public static void Stop()
        {
            canLoop = false;
            foreach (var thread in threads)
            {
                thread.Join();
            }
            threads.Clear();
        }

        private static void StartThread(string name, ThreadStart loop)
        {
            // Background threads do not keep the process alive if it ends without calling Stop.
            var thread = new Thread(loop) { Name = name, IsBackground = true };
            threads.Add(thread);
            thread.Start();
        }
    }
}
