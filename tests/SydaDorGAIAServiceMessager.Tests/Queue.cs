/*
 * Shared helpers over the msg_mail table and the directory where sent mails land as files. They
 * reset both, insert rows, read a row's status and run count, read back one sent mail, and poll
 * until a condition holds. Each call opens and closes its own connection from the GAIA connection
 * string. Test parallelization is off for the assembly, since every test shares this table, this
 * directory and the service's static pools.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SydaDorGAIAServiceMessager.Tests
{
    /// <summary>
    /// The mail table and the pickup directory the tests share: each test starts from both empty.
    /// </summary>
    public static class Queue
    {
        /// <summary>
        /// Sent mails are read from here as files, one message per file.
        /// </summary>
        public static readonly string MailDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mail");

        public static void Reset()
        {
            Sql("TRUNCATE msg_mail");
            if (Directory.Exists(MailDirectory))
            {
                // The directory is deleted rather than emptied, and Mail treats a missing
                // directory as no mail sent.
                Directory.Delete(MailDirectory, true);
            }
        }

        /// <summary>Inserts a row with the named columns and returns its id.</summary>
        public static string Insert(params object[] columnsAndValues)
        {
            var id = Guid.NewGuid().ToString();
            // Arguments alternate name, value. For ("recipient", "x", "subject", "y") the names
            // are recipient and subject, and the statement becomes INSERT INTO msg_mail (id,
            // recipient, subject) VALUES (@id, @recipient, @subject). An odd trailing name is
            // dropped by the integer division.
            var names = Enumerable.Range(0, columnsAndValues.Length / 2).Select(i => (string)columnsAndValues[2 * i]).ToList();
            using (var connection = Open())
            using (var command = new NpgsqlCommand(string.Format("INSERT INTO msg_mail (id, {0}) VALUES (@id, @{1})",
                string.Join(", ", names), string.Join(", @", names)), connection))
            {
                command.Parameters.AddWithValue("id", id);
                for (var i = 0; i < names.Count; i++)
                {
                    command.Parameters.AddWithValue(names[i], columnsAndValues[2 * i + 1]);
                }
                command.ExecuteNonQuery();
            }
            return id;
        }

        /// <summary>"STATUS RUNTIMES" of the row.</summary>
        public static string State(string id)
        {
            using (var connection = Open())
            using (var command = new NpgsqlCommand("SELECT status || ' ' || run_times FROM msg_mail WHERE id = @id", connection))
            {
                command.Parameters.AddWithValue("id", id);
                // An id with no matching row gives null.
                return (string)command.ExecuteScalar();
            }
        }

        public static void Sql(string sql)
        {
            using (var connection = Open())
            using (var command = new NpgsqlCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>The headers and the decoded body of the one mail with this subject, or null.</summary>
        public static string Mail(string subject)
        {
            if (!Directory.Exists(MailDirectory))
            {
                return null;
            }
            // The subject must fill a whole header line, so a subject that merely starts another
            // one does not match it.
            var mails = Directory.GetFiles(MailDirectory).Select(File.ReadAllText).Where(m => m.Contains("Subject: " + subject + "\r\n")).ToList();
            // Fails the test if the same subject was written more than once.
            Assert.True(mails.Count <= 1, "mail sent twice: " + subject);
            if (mails.Count == 0)
            {
                return null;
            }
            // The first blank line ends the headers, and the piece after it is the body, base64
            // text decoded as UTF-8.
            var parts = Regex.Split(mails[0], "\r\n\r\n");
            return parts[0] + "\n\n" + Encoding.UTF8.GetString(Convert.FromBase64String(parts[1].Trim()));
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Uses the real clock, not SystemTime, so a faked service clock cannot hold off the 20
            // second timeout.
            var deadline = DateTime.Now.AddSeconds(20);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                Thread.Sleep(200);
            }
        }

        private static NpgsqlConnection Open()
        {
            // The caller owns the open connection and disposes it.
            var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["GAIA"].ConnectionString);
            connection.Open();
            return connection;
        }
    }
}
