/*
 * Holds the in-memory list of pending mail tasks that the producer and the sending loop share.
 * Instance hands out one lazily created pool. Every member that touches the list takes the pool's
 * own monitor, marks isUse around its work and pulses on leaving, so adds, reads and removals are
 * serialised. Read does not take a task out: it marks the task IsDoing and leaves it in the list
 * until the caller calls Remove, which is how a failed task stays queued for a retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace SydaDor.GAIA.Service.Messager.Lib
{
    /// <summary>
    ///     邮件池
    /// </summary>
    [Serializable]
    public sealed class MailTaskPool
    {
        private static readonly object syncRoot = new object();
        /// <summary>
        /// volatile makes the instance written inside the lock visible to threads doing the
        /// unlocked first null check in Instance.
        /// </summary>
        private static volatile MailTaskPool _instance;
        private bool isUse;
        private List<MailTask> mailTasks;

        /// <summary>
        /// The constructor is public, so a pool built with new is separate from the one Instance
        /// returns and shares no tasks with it.
        /// </summary>
        public MailTaskPool()
        {
            mailTasks = new List<MailTask>();
        }

        /// <summary>
        ///     用来实现同一服务中能共享邮件池，确保邮件池只有一个
        /// </summary>
        /// <returns></returns>
        public static MailTaskPool Instance()
        {
            // The null check runs outside and again inside the lock, so the common path takes no
            // lock, while two threads racing on first use still create only one pool.
            if (_instance == null)
            {
                lock (syncRoot)
                {
                    if (_instance == null)
                    {
                        _instance = new MailTaskPool();
                    }
                }
            }
            return _instance;
        }

        /// <summary>
        ///     添加邮件
        /// </summary>
        /// <param name="task"></param>
        public void Add(MailTask task)
        {
            lock (this)
            {
                if (isUse)
                    try
                    {
                        Monitor.Wait(this);
                    }
                    catch (SynchronizationLockException ex)
                    {
                        LogHelper.Debug(ex.Message);
                    }
                    catch (ThreadInterruptedException ex)
                    {
                        LogHelper.Debug(ex.Message);
                    }

                isUse = true;

                // Nothing checks for an existing Id, so the same task can be queued twice.
                mailTasks.Add(task);
                Count = mailTasks.Count;

                isUse = false;

                Monitor.Pulse(this);
            }
        }

        /// <summary>
        ///     添加邮件
        /// </summary>
        /// <param name="tasks"></param>
        public void AddRange(IEnumerable<MailTask> tasks)
        {
            lock (this)
            {
                if (isUse)
                    try
                    {
                        Monitor.Wait(this);
                    }
                    catch (SynchronizationLockException ex)
                    {
                        LogHelper.Debug(ex.Message);
                    }
                    catch (ThreadInterruptedException ex)
                    {
                        LogHelper.Debug(ex.Message);
                    }

                isUse = true;

                // tasks is enumerated here, under the lock; a lazy sequence such as the one
                // MessagerProducer.EnterPool passes has its MailTask objects built at this point.
                mailTasks.AddRange(tasks);
                Count = mailTasks.Count;

                isUse = false;

                Monitor.Pulse(this);
            }
        }

        /// <summary>
        ///     取出第一个拥有激活信息的邮件
        /// </summary>
        /// <returns></returns>
        public MailTask Read()
        {
            MailTask task = null;
            lock (this)
            {
                if (isUse)
                    try
                    {
                        Monitor.Wait(this);
                    }
                    catch (SynchronizationLockException ex)
                    {
                        LogHelper.Debug(ex.Message);
                    }
                    catch (ThreadInterruptedException ex)
                    {
                        LogHelper.Debug(ex.Message);
                    }

                isUse = true;

                // Takes the earliest added task that is due and not already taken. A task with no
                // LastRunOn and no ActiveOn is due at once; one that failed at 10:00 with a
                // five-minute ErrorIntervalMinute becomes due at 10:05.
                task = mailTasks.FirstOrDefault(p => p.PredictTime <= SystemTime.Now() && !p.IsDoing);

                if (task != null)
                {
                    // Setting IsDoing inside the lock keeps a second reader from getting the same
                    // task until the sending loop removes it or clears the flag.
                    task.IsDoing = true;
                }

                Count = mailTasks.Count;

                isUse = false;

                Monitor.Pulse(this);
            }

            return task;
        }

        public MailTask GetTaskById(Guid taskId)
        {
            MailTask task = null;
            lock (this)
            {
                if (isUse)
                    try
                    {
                        Monitor.Wait(this);
                    }
                    catch (SynchronizationLockException ex)
                    {
                        LogHelper.Debug(ex.Message);
                    }
                    catch (ThreadInterruptedException ex)
                    {
                        LogHelper.Debug(ex.Message);
                    }

                isUse = true;

                // Ids are compared with the Guid's text, case ignored, so a null Id is never
                // matched. When several tasks share an Id, the earliest added one wins.
                task = mailTasks.FirstOrDefault(p => string.Equals(p.Id, taskId.ToString(), StringComparison.OrdinalIgnoreCase));

                isUse = false;

                Monitor.Pulse(this);
            }

            return task;
        }

        public bool Remove(MailTask task)
        {
            var result = false;
            lock (this)
            {
                if (isUse)
                    try
                    {
                        Monitor.Wait(this);
                    }
                    catch (SynchronizationLockException ex)
                    {
                        LogHelper.Debug(ex.Message);
                    }
                    catch (ThreadInterruptedException ex)
                    {
                        LogHelper.Debug(ex.Message);
                    }

                isUse = true;

                // MailTask shows no equality override, so this matches only the same object
                // reference, as returned by Read or GetTaskById, and gives false if that object is
                // already gone.
                result = mailTasks.Remove(task);
                Count = mailTasks.Count;

                isUse = false;

                Monitor.Pulse(this);
            }

            return result;
        }

        public void Clear()
        {
            lock (this)
            {
                if (isUse)
                    try
                    {
                        Monitor.Wait(this);
                    }
                    catch (SynchronizationLockException ex)
                    {
                        LogHelper.Debug(ex.Message);
                    }
                    catch (ThreadInterruptedException ex)
                    {
                        LogHelper.Debug(ex.Message);
                    }

                isUse = true;

                mailTasks.Clear();
                Count = 0;
                isUse = false;

                Monitor.Pulse(this);
            }
        }

        /// <summary>
        /// Set under the lock after each change; a reader outside the lock gets the size as of the
        /// last add, read, remove or clear.
        /// </summary>
        public int Count { get; private set; }
    }
}
