/*
 * Defines the in-memory task records the pools hold. BaseTask carries what sending needs and can
 * be built from a stored MsgMailEntity or from a newly submitted EmailMessage. MailTask adds
 * PredictTime, the moment from which MailTaskPool.Read treats the task as due; ParserTask adds the
 * parser name, template and five segment values. The members marked DataMember form the serialised
 * shape, and IsDoing, the pool's taken flag, is not among them.
 */
using System;
using System.Runtime.Serialization;
using SydaDor.GAIA.Kernel.Entity;
using SydaDor.GAIA.Kernel.Entity.MDC;

namespace SydaDor.GAIA.Service.Messager.Lib
{
    /// <summary>
    ///     任务基类
    /// </summary>
    [Serializable]
    [DataContract]
    public class BaseTask
    {
        /// <summary>
        /// Every constructor path runs this first, so a task starts with EnterTime set to now, the
        /// initial status and IsDoing cleared; the entity constructor does not copy the stored
        /// status over it.
        /// </summary>
        public BaseTask()
        {
            EnterTime = SystemTime.Now();
            Status = MailStatus.MAIL_STASTU_INIT;
            IsDoing = false;
        }

        public BaseTask(MsgMailEntity entity) : this()
        {
            Id = entity.Id;
            AppModule = entity.AppModule;
            CreatedOn = entity.CreatedOn;
            // RunTimes and LastRunOn come from the store, so a reloaded task keeps its attempt
            // count and its retry delay.
            RunTimes = entity.RunTimes;
            LastRunOn = entity.LastRunOn;
            ActiveOn = entity.ActiveOn;
            ExpiredOn = entity.ExpiredOn;
            FileGroupId = entity.FileGroupId;
            SmtpServerId = entity.SmtpServerId;
            Subject = entity.Subject;
            Body = entity.Body;
            // Blank address strings become null. Otherwise leading and trailing ';' are cut before
            // splitting: "a@x;b@y;" gives ["a@x", "b@y"], while "a@x;;b@y" keeps an empty entry in
            // the middle, and spaces around addresses are kept.
            Recipient = string.IsNullOrWhiteSpace(entity.Recipient) ? null : entity.Recipient.Trim(new[] { ';' }).Split(';');
            CC = string.IsNullOrWhiteSpace(entity.Cc) ? null : entity.Cc.Trim(new[] { ';' }).Split(';');
            BCC = string.IsNullOrWhiteSpace(entity.Bcc) ? null : entity.Bcc.Trim(new[] { ';' }).Split(';');
        }

        public BaseTask(DomainObjects.EmailMessage msg) : this()
        {
            Id = msg.Id;
            AppModule = msg.AppModule;
            // A new message has had no attempt yet, so it counts as created now, with a zero count
            // and no LastRunOn.
            CreatedOn = SystemTime.Now();
            RunTimes = 0;
            LastRunOn = null;
            ActiveOn = msg.ActiveOn;
            ExpiredOn = msg.ExpiredOn;
            FileGroupId = msg.FileGroupId;
            SmtpServerId = msg.SmtpServerId;
            Subject = msg.Subject;
            Body = msg.Body;
            // The message's arrays are assigned as they are, so the task and msg refer to the same
            // arrays.
            Recipient = msg.Recipient;
            CC = msg.CC;
            BCC = msg.BCC;
        }
        /// <summary>
        ///     Id
        /// </summary>
        [DataMember]
        public string Id { get; set; }
        /// <summary>
        ///     应用标识
        /// </summary>
        [DataMember]
        public string AppModule { get; set; }
        /// <summary>
        ///     进入队列时间
        /// </summary>
        [DataMember]
        public DateTime EnterTime { get; internal set; }
        /// <summary>
        ///     创建时间
        /// </summary>
        [DataMember]
        public DateTime CreatedOn { get; internal set; }
        /// <summary>
        ///     尝试执行次数
        /// </summary>
        [DataMember]
        public int RunTimes { get; internal set; }
        /// <summary>
        ///     最后尝试执行时间
        /// </summary>
        [DataMember]
        public DateTime? LastRunOn { get; set; }
        /// <summary>
        ///     激活时间
        /// </summary>
        [DataMember]
        public DateTime? ActiveOn { get; internal set; }
        /// <summary>
        ///     过期时间
        /// </summary>
        [DataMember]
        public DateTime? ExpiredOn { get; internal set; }
        /// <summary>
        ///     状态
        /// </summary>
        [DataMember]
        public MailStatus Status { get; internal set; }
        /// <summary>
        ///     是否正在工作中
        /// </summary>
        public bool IsDoing { get; internal set; }

        /// <summary>
        ///     收件人
        /// </summary>
        [DataMember]
        public string[] Recipient { get; set; }
        /// <summary>
        ///     抄送人
        /// </summary>
        [DataMember]
        public string[] CC { get; set; }
        /// <summary>
        ///     密送人
        /// </summary>
        [DataMember]
        public string[] BCC { get; set; }
        /// <summary>
        ///     标题
        /// </summary>
        [DataMember]
        public string Subject { get; set; }
        /// <summary>
        ///     内文
        /// </summary>
        [DataMember]
        public string Body { get; set; }
        /// <summary>
        ///     附件Id
        /// </summary>
        [DataMember]
        public string FileGroupId { get; set; }
        /// <summary>
        ///     Smtp服务器
        /// </summary>
        [DataMember]
        public string SmtpServerId { get; set; }
    }
    /// <summary>
    ///     联络任务
    /// </summary>
    [Serializable]
    [DataContract]
    public class MailTask : BaseTask
    {
        public MailTask() { }
        public MailTask(MsgMailEntity entity) : base(entity) { }
        public MailTask(DomainObjects.EmailMessage msg) : base(msg) { }


        /// <summary>
        ///     预计执行时间
        /// </summary>
        [DataMember]
        public DateTime PredictTime
        {
            get
            {
                // PredictTime is computed on each read and is not stored. A task that has not run
                // is due now; after an attempt it waits MessagerConst.ErrorIntervalMinute minutes
                // from LastRunOn, and a later ActiveOn pushes it back further. Example: last run
                // 10:00, interval 5 and ActiveOn 10:30 give 10:30; with ActiveOn 9:00 the result
                // is 10:05.
                var result = SystemTime.Now();
                if (LastRunOn != null)
                {
                    result = LastRunOn.Value.AddMinutes(MessagerConst.ErrorIntervalMinute);
                }

                if (ActiveOn != null)
                {
                    if (result < ActiveOn.Value)
                    {
                        result = ActiveOn.Value;
                    }
                }

                return result;
            }
            private set { }
        }
    }
    /// <summary>
    ///     解析任务
    /// </summary>
    [Serializable]
    [DataContract]
    public class ParserTask : BaseTask
    {
        /// <summary>
        /// Besides the base fields, takes the parser name, template Id and segments from the stored
        /// row; MessagerProducer.EnterPool builds a ParserTask only when ParserName is not blank.
        /// </summary>
        public ParserTask(MsgMailEntity entity) : base(entity)
        {
            ParserName = entity.ParserName;
            TemplateId = entity.TemplateId;
            Segment1 = entity.Segment1;
            Segment2 = entity.Segment2;
            Segment3 = entity.Segment3;
            Segment4 = entity.Segment4;
            Segment5 = entity.Segment5;
        }

        public ParserTask(DomainObjects.EmailMessage msg) : base(msg)
        {
            ParserName = msg.ParserName;
            TemplateId = msg.TemplateId;
            Segment1 = msg.Segment1;
            Segment2 = msg.Segment2;
            Segment3 = msg.Segment3;
            Segment4 = msg.Segment4;
            Segment5 = msg.Segment5;
        }

        /// <summary>
        ///     解析器名称
        /// </summary>
        [DataMember]
        public string ParserName { get; set; }
        /// <summary>
        ///     模板Id
        /// </summary>
        [DataMember]
        public string TemplateId { get; set; }
        [DataMember]
        public string Segment1 { get; set; }
        [DataMember]
        public string Segment2 { get; set; }
        [DataMember]
        public string Segment3 { get; set; }
        [DataMember]
        public string Segment4 { get; set; }
        [DataMember]
        public string Segment5 { get; set; }
    }
}
