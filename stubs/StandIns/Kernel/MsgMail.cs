// Stand-in for the GAIA kernel's mail queue entity, status and service. The service keeps the
// queue in the PostgreSQL table of SydaDor.GAIA.Service.Messager.Lib/msg_mail.sql, reached through
// the "GAIA" connection string of App.config.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using Npgsql;
using SydaDor.GAIA.Kernel.Entity.MDC;
using SydaDor.GAIA.Kernel.Services.MDC.Interfaces;

namespace SydaDor.GAIA
{
    public enum MailStatus
    {
        MAIL_STASTU_INIT,
        MAIL_STATUS_SENDING,
        MAIL_STATUS_PARSING,
        MAIL_STATUS_SUCCESS,
        MAIL_STATUS_SEND_FAIL,
        MAIL_STATUS_FATAL_ERROR,
        MAIL_STASTU_EXPIRED
    }
}

namespace SydaDor.GAIA.Kernel.Entity.MDC
{
    public class MsgMailEntity
    {
        public string Id { get; set; }
        public string AppModule { get; set; }
        public DateTime CreatedOn { get; set; }
        public int RunTimes { get; set; }
        public DateTime? LastRunOn { get; set; }
        public DateTime? ActiveOn { get; set; }
        public DateTime? ExpiredOn { get; set; }
        public string FileGroupId { get; set; }
        public string SmtpServerId { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Recipient { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string ParserName { get; set; }
        public string TemplateId { get; set; }
        public string Segment1 { get; set; }
        public string Segment2 { get; set; }
        public string Segment3 { get; set; }
        public string Segment4 { get; set; }
        public string Segment5 { get; set; }
        public MailStatus Status { get; set; }
    }
}

namespace SydaDor.GAIA.Kernel.Services.MDC.Interfaces
{
    public interface IMsgMailService
    {
        bool Create(MsgMailEntity entity);
        void UpdateTask(MsgMailEntity entity);
        ICollection<MsgMailEntity> SyncToQueue(int count);
        void InitQueue();
    }
}

namespace SydaDor.GAIA.Kernel.Services.MDC.Implementation
{
    public class MsgMailService : IMsgMailService
    {
        private const string Columns = "id, app_module, created_on, run_times, last_run_on, active_on, expired_on, file_group_id, smtp_server_id, subject, body, recipient, cc, bcc, parser_name, template_id, segment1, segment2, segment3, segment4, segment5, status";

        public bool Create(MsgMailEntity entity)
        {
            return Execute(
                "INSERT INTO msg_mail (id, app_module, run_times, last_run_on, active_on, expired_on, file_group_id, smtp_server_id, subject, body, recipient, cc, bcc, parser_name, template_id, segment1, segment2, segment3, segment4, segment5, status) " +
                "VALUES (@id, @app_module, @run_times, @last_run_on, @active_on, @expired_on, @file_group_id, @smtp_server_id, @subject, @body, @recipient, @cc, @bcc, @parser_name, @template_id, @segment1, @segment2, @segment3, @segment4, @segment5, @status)",
                entity.Id, entity.AppModule, entity.RunTimes, entity.LastRunOn, entity.ActiveOn, entity.ExpiredOn, entity.FileGroupId, entity.SmtpServerId,
                entity.Subject, entity.Body, entity.Recipient, entity.Cc, entity.Bcc, entity.ParserName, entity.TemplateId,
                entity.Segment1, entity.Segment2, entity.Segment3, entity.Segment4, entity.Segment5, entity.Status.ToString()) == 1;
        }

        public void UpdateTask(MsgMailEntity entity)
        {
            Execute("UPDATE msg_mail SET status = @status, run_times = @run_times, last_run_on = @last_run_on WHERE id = @id",
                entity.Status.ToString(), entity.RunTimes, entity.LastRunOn, entity.Id);
        }

        /// <summary>
        /// Takes at most count INIT rows, oldest first, and marks them sending (parsing where a
        /// parser is named), so that the next call does not return them again.
        /// </summary>
        public ICollection<MsgMailEntity> SyncToQueue(int count)
        {
            var sql = "UPDATE msg_mail SET status = CASE WHEN COALESCE(btrim(parser_name), '') = '' THEN @sending ELSE @parsing END " +
                "WHERE id IN (SELECT id FROM msg_mail WHERE status = @init ORDER BY created_on LIMIT @count FOR UPDATE SKIP LOCKED) " +
                "RETURNING " + Columns;
            var result = new List<MsgMailEntity>();
            using (var connection = Open())
            using (var command = Command(connection, sql, MailStatus.MAIL_STATUS_SENDING.ToString(), MailStatus.MAIL_STATUS_PARSING.ToString(), MailStatus.MAIL_STASTU_INIT.ToString(), count))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(new MsgMailEntity
                    {
                        Id = reader.GetString(0),
                        AppModule = Text(reader, 1),
                        CreatedOn = reader.GetDateTime(2),
                        RunTimes = reader.GetInt32(3),
                        LastRunOn = Time(reader, 4),
                        ActiveOn = Time(reader, 5),
                        ExpiredOn = Time(reader, 6),
                        FileGroupId = Text(reader, 7),
                        SmtpServerId = Text(reader, 8),
                        Subject = Text(reader, 9),
                        Body = Text(reader, 10),
                        Recipient = Text(reader, 11),
                        Cc = Text(reader, 12),
                        Bcc = Text(reader, 13),
                        ParserName = Text(reader, 14),
                        TemplateId = Text(reader, 15),
                        Segment1 = Text(reader, 16),
                        Segment2 = Text(reader, 17),
                        Segment3 = Text(reader, 18),
                        Segment4 = Text(reader, 19),
                        Segment5 = Text(reader, 20),
                        Status = (MailStatus)Enum.Parse(typeof(MailStatus), reader.GetString(21))
                    });
                }
            }
            return result.OrderBy(e => e.CreatedOn).ToList();
        }

        /// <summary>
        /// Puts the rows left sending or parsing back to INIT.
        /// </summary>
        public void InitQueue()
        {
            Execute("UPDATE msg_mail SET status = @init WHERE status IN (@sending, @parsing)",
                MailStatus.MAIL_STASTU_INIT.ToString(), MailStatus.MAIL_STATUS_SENDING.ToString(), MailStatus.MAIL_STATUS_PARSING.ToString());
        }

        private static NpgsqlConnection Open()
        {
            var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["GAIA"].ConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Binds the values, in order, to the @names of the SQL as they first appear.
        /// </summary>
        private static NpgsqlCommand Command(NpgsqlConnection connection, string sql, params object[] values)
        {
            var command = new NpgsqlCommand(sql, connection);
            var names = System.Text.RegularExpressions.Regex.Matches(sql, @"@\w+").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value).Distinct().ToList();
            for (var i = 0; i < names.Count; i++)
            {
                command.Parameters.AddWithValue(names[i], values[i] ?? DBNull.Value);
            }
            return command;
        }

        private static int Execute(string sql, params object[] values)
        {
            using (var connection = Open())
            using (var command = Command(connection, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        private static string Text(NpgsqlDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? null : reader.GetString(index);
        }

        private static DateTime? Time(NpgsqlDataReader reader, int index)
        {
            return reader.IsDBNull(index) ? (DateTime?)null : reader.GetDateTime(index);
        }
    }
}
