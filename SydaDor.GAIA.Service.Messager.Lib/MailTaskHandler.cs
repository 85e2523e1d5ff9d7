/*
 * Runs the sending loop for plain mail. While MessageService.CanLoop holds, it takes the next due
 * task from the shared MailTaskPool and drops tasks that are over the attempt limit or past
 * ExpiredOn. It turns the rest into an EmailMessage for the injected sender and records the
 * outcome through PersistentHelper.UpdateTask. The pool's IsDoing flag is the hand-off: Read sets
 * it, and this loop either removes the task or clears the flag, so a later pass can retry the task
 * once its PredictTime comes due.
 */
using System;
using System.Threading;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Infrastructure;
using SydaDor.GAIA.Kernel.Entity;

namespace SydaDor.GAIA.Service.Messager.Lib
{
    /// <summary>
    ///     邮件处理器
    /// </summary>
    public class MailTaskHandler
    {
        /// <summary>
        /// Resolved once under the name "sendermail" when the class is first used, and shared by
        /// every pass of the loop.
        /// </summary>
        private static IEmailSender sender = IoC.Resolve<IEmailSender>("sendermail");
        /// <summary>
        ///     处理邮件的方法，挂载到线程执行
        /// </summary>
        public static void Process()
        {
            try
            {
                // The catch sits outside the loop, so an exception that escapes the inner
                // handling, from Read or the pool for example, ends Process for good rather than
                // just one pass.
                while (MessageService.CanLoop)
                {
                    LogHelper.Debug("正在读取邮件任务...");
                    var task = MailTaskPool.Instance().Read();
                    if (task != null)
                    {
                        LogHelper.Debug(string.Format("取得邮件任务:{0}", task.Id));
                        // A task already at the limit is dropped from memory without a database
                        // update, so its stored status stays whatever was last written.
                        if (task.RunTimes >= MessagerConst.MaxRunTimes)
                        {
                            MailTaskPool.Instance().Remove(task);
                            LogHelper.Debug(string.Format("邮件:{0}处理超过最大次数，从处理队列中去掉", task.Id));
                            continue;
                        }

                        // The attempt is counted and stamped before sending; LastRunOn feeds
                        // MailTask.PredictTime, which holds a retry back until the error interval
                        // has passed.
                        task.RunTimes = task.RunTimes + 1;
                        task.LastRunOn = SystemTime.Now();

                        if (task.ExpiredOn.HasValue)
                        {
                            if (task.ExpiredOn.Value < SystemTime.Now())
                            {
                                // The expiry check runs after the attempt is counted, so the
                                // expired status is written with the incremented RunTimes; IsDoing
                                // stays set, but the task leaves the pool.
                                task.Status = MailStatus.MAIL_STASTU_EXPIRED;
                                PersistentHelper.UpdateTask(task);
                                MailTaskPool.Instance().Remove(task);
                                LogHelper.Debug(string.Format("邮件:{0}已经过期，从处理队列中去掉", task.Id));
                                continue;
                            }
                        }

                        var msg = new EmailMessage();
                        msg.Id = task.Id;
                        msg.Recipient = task.Recipient;
                        msg.CC = task.CC;
                        msg.BCC = task.BCC;
                        msg.Subject = task.Subject;
                        msg.Body = task.Body;
                        msg.FileGroupId = task.FileGroupId;
                        msg.AppModule = task.AppModule;
                        msg.SmtpServerId = task.SmtpServerId;

                        try
                        {
                            var isSuccess = sender.Send(msg);
                            task.Status = isSuccess ? MailStatus.MAIL_STATUS_SUCCESS : MailStatus.MAIL_STATUS_SEND_FAIL;
                            LogHelper.Info("Mail Messager Service", string.Format("发送Mail Id:{1} 状态:{0}", task.Status, msg.Id));
                        }
                        catch (Exception ex)
                        {
                            task.Status = MailStatus.MAIL_STATUS_FATAL_ERROR;
                            LogHelper.Exception("Mail Messager Service", ex);
                        }
                        finally
                        {
                            // Success or a used-up attempt count removes the task; otherwise
                            // clearing IsDoing lets Read hand it out again. For example, with a
                            // limit of 3, a third failed send makes RunTimes 3 and removes the
                            // task here.
                            if (task.Status == MailStatus.MAIL_STATUS_SUCCESS || task.RunTimes >= MessagerConst.MaxRunTimes)
                            {
                                MailTaskPool.Instance().Remove(task);
                            }
                            else
                            {
                                task.IsDoing = false;
                            }

                            // This runs on every path after a send, so the status and RunTimes
                            // are written back even when the send threw; a failed write is logged.
                            PersistentHelper.UpdateTask(task);

                            LogHelper.Debug(string.Format("邮件任务已经已经运行了{1}次,邮件任务标识:{0}", task.Id, task.RunTimes));
                        }
                    }
                    else
                    {
                        LogHelper.Debug("未读取到邮件任务");
                    }

                    // The pause runs whether or not a task was found, so an empty pool does not
                    // spin the loop.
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
