/*
 * Keeps one process-wide list of parse tasks behind a lazily created singleton. Every list
 * operation locks the instance. Read finds an idle task and claims it inside one lock, so two
 * concurrent readers cannot both get the same idle task. Tasks stay in the list while they are
 * being processed and leave it, within this class, only through Remove or Clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SydaDor.GAIA.Service.Messager.Lib
{
    /// <summary>
    ///     解析池
    /// </summary>
    [Serializable]
    public sealed class ParserTaskPool
    {
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Marked volatile so that the unlocked first check in Instance sees a fully published
        /// instance. The second check inside the lock stops two threads from each creating one.
        /// </summary>
        private static volatile ParserTaskPool _instance;
        private readonly List<ParserTask> parserTasks = new List<ParserTask>();

        /// <summary>
        ///     用来实现同一服务中能共享解析池，确保解析池只有一个
        /// </summary>
        public static ParserTaskPool Instance()
        {
            if (_instance == null)
            {
                lock (syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new ParserTaskPool();
                    }
                }
            }
            return _instance;
        }

        public void Add(ParserTask task)
        {
            lock (this)
            {
                parserTasks.Add(task);
            }
        }

        public void AddRange(IEnumerable<ParserTask> tasks)
        {
            lock (this)
            {
                parserTasks.AddRange(tasks);
            }
        }

        /// <summary>
        ///     取出第一个未在处理中的解析任务，并标记为处理中
        /// </summary>
        public ParserTask Read()
        {
            lock (this)
            {
                // The list keeps insertion order, so the earliest-added idle task is returned
                // first.
                var task = parserTasks.FirstOrDefault(p => !p.IsDoing);
                if (task != null)
                {
                    task.IsDoing = true;
                }
                return task;
            }
        }

        public bool Remove(ParserTask task)
        {
            lock (this)
            {
                return parserTasks.Remove(task);
            }
        }

        public void Clear()
        {
            lock (this)
            {
                parserTasks.Clear();
            }
        }
    }
}
