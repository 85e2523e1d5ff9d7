/*
 * Connects the task types to the mail store through one MsgMailService, created in the static
 * constructor and shared by every call. Each method maps between MsgMailEntity and the task or
 * message types, calls the service, then logs and swallows any exception. Callers therefore get a
 * fallback result (false, an empty list, or nothing) instead of an error. AddTask stores new
 * messages, SyncDBToQueue pulls batches for MessagerProducer, UpdateTask writes back attempt
 * results and InitTasks resets the queue at start-up.
 */
using System;
using System.Collections.Generic;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Kernel.Entity.MDC;
using SydaDor.GAIA.Kernel.Services.MDC.Implementation;
using SydaDor.GAIA.Kernel.Services.MDC.Interfaces;

namespace SydaDor.GAIA.Service.Messager.Lib
{
    /// <summary>
    ///     与数据库通信的类
    /// </summary>
    public static class PersistentHelper
    {
        private static IMsgMailService _msgMailService;

        static PersistentHelper()
        {
            _msgMailService = new MsgMailService();
        }
        /// <summary>
        ///     更新邮件状态
        /// </summary>
        /// <param name="task"></param>
        internal static void UpdateTask(BaseTask task)
        {
            // Only Id, RunTimes, LastRunOn and Status are filled in. LastRunOn is the time of the
            // latest attempt, set where the attempt is counted. A database error is logged and
            // swallowed, so the sending and parser loops keep running.
            var data = new MsgMailEntity();
            data.Id = task.Id;
            data.RunTimes = task.RunTimes;
            data.LastRunOn = task.LastRunOn;
            data.Status = task.Status;
            try
            {
                _msgMailService.UpdateTask(data);
            }
            catch (Exception ex)
            {
                LogHelper.Debug(string.Format("数据库更新邮件状态（UpdateTask）异常:{0}", task.Id));
                LogHelper.Exception("Mail Messager Service", ex);
            }
        }
        /// <summary>
        ///     将任务添加到队列中
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        internal static bool AddTask(EmailMessage msg)
        {
            var result = false;
            try
            {
                var data = new MsgMailEntity();
                data.Id = msg.Id;
                data.ActiveOn = msg.ActiveOn;
                data.AppModule = msg.AppModule;
                data.FileGroupId = msg.FileGroupId;
                data.ExpiredOn = msg.ExpiredOn;
                data.Subject = msg.Subject;
                data.Body = msg.Body;
                // Address arrays are stored as one ';'-joined string, which the BaseTask entity
                // constructor splits back; for example ["a@x", "b@y"] becomes "a@x;b@y", and a
                // null array becomes an empty string.
                data.Bcc = msg.BCC == null ? string.Empty : string.Join(";", msg.BCC);
                data.Recipient = msg.Recipient == null ? string.Empty : string.Join(";", msg.Recipient);
                data.Cc = msg.CC == null ? string.Empty : string.Join(";", msg.CC);
                data.LastRunOn = null;
                data.ParserName = msg.ParserName;
                // A new row starts with no attempts, no LastRunOn and the initial status.
                data.RunTimes = 0;
                data.SmtpServerId = msg.SmtpServerId;
                data.TemplateId = msg.TemplateId;
                data.Segment1 = msg.Segment1;
                data.Segment2 = msg.Segment2;
                data.Segment3 = msg.Segment3;
                data.Segment4 = msg.Segment4;
                data.Segment5 = msg.Segment5;
                data.Status = MailStatus.MAIL_STASTU_INIT;
                // result holds the answer from Create and stays false when the call throws.
                result = _msgMailService.Create(data);
            }
            catch (Exception ex)
            {
                LogHelper.Debug(string.Format("数据库写入信息（AddTask）异常:{0}", msg.Id));
                LogHelper.Exception("Mail Messager Service", ex);
            }

            return result;
        }
        /// <summary>
        ///     从数据库中抓取邮件
        /// </summary>
        /// <returns></returns>
        internal static ICollection<MsgMailEntity> SyncDBToQueue()
        {
            // Starts as an empty list, so a failed read still returns something Sync can count and
            // enumerate.
            ICollection<MsgMailEntity> result = new List<MsgMailEntity>();
            try
            {
                result = _msgMailService.SyncToQueue(MessagerConst.SyncDbTaskNum);
            }
            catch (Exception ex)
            {
                LogHelper.Debug("数据库读取 （SyncDBToQueue）异常");
                LogHelper.Exception("Mail Messager Service", ex);
            }

            return result;
        }
        /// <summary>
        ///     开始服务时，初始化邮件
        /// </summary>
        internal static void InitTasks()
        {
            try
            {
                // A failure here is only logged, so MessagerProducer.Init finishes and the loops
                // start even if the reset did not happen.
                _msgMailService.InitQueue();
            }
            catch (Exception ex)
            {
                LogHelper.Debug("数据库初始化邮件任务（InitTasks）异常");
                LogHelper.Exception("Mail Messager Service", ex);
            }
        }
    }
}
