/*
 * Drains the parse pool in a polling loop. Each claimed task is handed to the parser it names. A
 * result becomes a MailTask in the mail pool, keeping the task's id and addressing but taking the
 * parser's subject and body. A null result counts as a failed attempt. It is written back through
 * PersistentHelper.UpdateTask, and the task is then either released for another try or dropped.
 * Each pass sleeps 100 ms, and the loop ends when CanLoop turns false.
 */
using System;
using System.Threading;

namespace SydaDor.GAIA.Service.Messager.Lib
{
    /// <summary>
    ///     解析处理器：解析后的邮件交给邮件池发送
    /// </summary>
    public class ParserTaskHandler
    {
        /// <summary>
        ///     处理解析任务的方法，挂载到线程执行
        /// </summary>
        public static void Process()
        {
            // The catch sits outside the while loop, so the first exception ends this thread for
            // good, and MessageService does not start it again.
            try
            {
                while (MessageService.CanLoop)
                {
                    // Read marks the returned task IsDoing, so later Reads skip it until it is
                    // released or removed.
                    var task = ParserTaskPool.Instance().Read();
                    if (task != null)
                    {
                        LogHelper.Debug(string.Format("取得解析任务:{0}", task.Id));
                        var parameter = new ParserParameter
                        {
                            Id = task.Id,
                            Subject = task.Subject,
                            Body = task.Body,
                            TemplateId = task.TemplateId,
                            Segment1 = task.Segment1,
                            Segment2 = task.Segment2,
                            Segment3 = task.Segment3,
                            Segment4 = task.Segment4,
                            Segment5 = task.Segment5
                        };
                        // The task's ParserName selects the parser, and a null result sends the
                        // task down the failure branch below.
                        var parsed = ParserManager.Process(task.ParserName, parameter);
                        if (parsed != null)
                        {
                            // Id is carried over unchanged. Subject and Body come from the parser,
                            // and every other field comes from the task.
                            MailTaskPool.Instance().Add(new MailTask
                            {
                                Id = task.Id,
                                AppModule = task.AppModule,
                                CreatedOn = task.CreatedOn,
                                RunTimes = task.RunTimes,
                                LastRunOn = task.LastRunOn,
                                ActiveOn = task.ActiveOn,
                                ExpiredOn = task.ExpiredOn,
                                FileGroupId = task.FileGroupId,
                                SmtpServerId = task.SmtpServerId,
                                Recipient = task.Recipient,
                                CC = task.CC,
                                BCC = task.BCC,
                                Subject = parsed.Subject,
                                Body = parsed.Body
                            });
                            // The task is removed only after its MailTask has been queued.
                            ParserTaskPool.Instance().Remove(task);
                        }
                        else
                        {
                            // A failed parse counts as a failed send: the attempt is written back,
                            // and the task is dropped once it reaches MaxRunTimes.
                            task.RunTimes = task.RunTimes + 1;
                            task.LastRunOn = SystemTime.Now();
                            task.Status = MailStatus.MAIL_STATUS_SEND_FAIL;
                            // Worked example with MaxRunTimes 3: a task that arrives with RunTimes
                            // 0 fails to 1, then 2, and is released each time. The third failure
                            // makes it 3 and removes it.
                            if (task.RunTimes >= MessagerConst.MaxRunTimes)
                            {
                                ParserTaskPool.Instance().Remove(task);
                            }
                            else
                            {
                                // Clearing IsDoing makes the task readable again. Read returns the
                                // first idle task in list order, so a retry can come as soon as
                                // the next pass.
                                task.IsDoing = false;
                            }
                            // The task is written back in both branches, so the stored status,
                            // count and time are updated whether the task is retried or dropped.
                            PersistentHelper.UpdateTask(task);
                            LogHelper.Debug(string.Format("解析任务失败{1}次,邮件任务标识:{0}", task.Id, task.RunTimes));
                        }
                    }

                    // The sleep runs even when a task was handled, so each pass takes at least 100
                    // ms and this loop handles at most ten tasks a second.
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Exception("Mail Messager Service", ex);
            }
        }
    }
}
