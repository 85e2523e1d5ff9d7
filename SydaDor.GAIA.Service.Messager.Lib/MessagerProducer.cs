/*
 * Feeds the in-memory pools from the database and from direct submissions. Sync loops while
 * MessageService.CanLoop holds: it pulls a batch through PersistentHelper.SyncDBToQueue, routes it
 * with EnterPool, then sleeps for MessagerConst.SyncDbInterval. EnterPool sends entries with a
 * blank ParserName to MailTaskPool as MailTask and the rest to ParserTaskPool as ParserTask. Init
 * empties both pools before asking the database to reset its queue.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Kernel.Entity.MDC;

namespace SydaDor.GAIA.Service.Messager.Lib
{
    /// <summary>
    /// 消息 消息生产者
    /// </summary>
    public static class MessagerProducer
    {
        /// <summary>
        ///     从DB读取并同步到消息池中
        /// </summary>
        public static void Sync()
        {
            try
            {
                while (MessageService.CanLoop)
                {
                    LogHelper.Debug("正在开始从数据库中取邮件任务...");
                    // A database failure yields an empty list rather than an exception, so the
                    // loop goes on and tries again after the sleep.
                    var lst = PersistentHelper.SyncDBToQueue();

                    EnterPool(lst);
                    LogHelper.Debug(string.Format("取到：{0}个邮件任务,加入邮件任务队列", lst.Count));

                    Thread.Sleep(MessagerConst.SyncDbInterval);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Exception("Mail Messager Service", ex);
            }
        }
        /// <summary>
        ///     生成队列中的邮件
        /// </summary>
        /// <param name="lst"></param>
        public static void EnterPool(ICollection<MsgMailEntity> lst)
        {
            // Both queries are lazy and each walks lst once when a pool's AddRange enumerates it,
            // so the task objects are built inside that pool's lock.
            var mails = lst.Where(v => string.IsNullOrWhiteSpace(v.ParserName)).Select(v => new MailTask(v));
            MailTaskPool.Instance().AddRange(mails);
            var parsers = lst.Where(v => !string.IsNullOrWhiteSpace(v.ParserName)).Select(v => new ParserTask(v));
            ParserTaskPool.Instance().AddRange(parsers);
        }

        internal static void EnterPool(EmailMessage msg)
        {
            if (string.IsNullOrWhiteSpace(msg.ParserName))
            {
                var mail = new MailTask(msg);
                MailTaskPool.Instance().Add(mail);
            }
            else
            {
                var parser = new ParserTask(msg);
                ParserTaskPool.Instance().Add(parser);
            }
        }
        /// <summary>
        ///     清空邮件池
        ///     读取DB(未发送,发送中,解析中)邮件任务
        /// </summary>
        public static void Init()
        {
            ParserTaskPool.Instance().Clear();
            MailTaskPool.Instance().Clear();
            PersistentHelper.InitTasks();
        }
    }
}
