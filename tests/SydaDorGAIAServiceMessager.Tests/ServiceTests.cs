/*
 * Runs the whole service against the shared table and mail directory, in three ways: through
 * TopShelfHost, through MessageService while status updates fail, and under a faked SystemTime
 * clock. The faked clock drives expiry, delayed activation, retry waits and the run limit. Each
 * test waits on row states with Queue.WaitFor and then checks the mail files.
 */
using System;
using System.Threading;
using SydaDor.GAIA.Service.Messager.Lib;
using SydaDor.GAIA.Service.Messager.TopShelf;
using Xunit;

namespace SydaDorGAIAServiceMessager.Tests
{
    public class ServiceTests
    {
        public ServiceTests()
        {
            Queue.Reset();
        }

        [Fact]
        public void HostSendsQueuedMailAndItsLoopsEndOnStop()
        {
            var host = new TopShelfHost();
            host.Start();
            // Recipient lists are split on semicolons. Empty entries, as in the second row, are
            // left out, and the rest are joined with ", " in the To header.
            var first = Queue.Insert("recipient", "a@example.com;b@example.com", "cc", "c@example.com", "bcc", "d@example.com", "subject", "first", "body", "Body one");
            var second = Queue.Insert("recipient", ";e@example.com;", "subject", "second", "body", "Body two");
            Queue.WaitFor(() => Queue.State(first) == "MAIL_STATUS_SUCCESS 1" && Queue.State(second) == "MAIL_STATUS_SUCCESS 1");
            Assert.Contains("To: a@example.com, b@example.com\r\nCc: c@example.com", Queue.Mail("first"));
            Assert.EndsWith("\n\nBody one", Queue.Mail("first"));
            Assert.Contains("To: e@example.com\r\n", Queue.Mail("second"));

            // After Stop, a new row must stay MAIL_STASTU_INIT 0 for a full sync interval plus one
            // second, which shows the loops have ended.
            host.Stop();
            var late = Queue.Insert("recipient", "f@example.com", "subject", "late");
            Thread.Sleep(MessagerConst.SyncDbInterval + 1000);
            Assert.Equal("MAIL_STASTU_INIT 0", Queue.State(late));
        }

        [Fact]
        public void SendingGoesOnAfterAStatusUpdateFails()
        {
            // This check lets mails be written for subjects starting with unsaved but makes their
            // update to MAIL_STATUS_SUCCESS fail.
            Queue.Sql("ALTER TABLE msg_mail ADD CONSTRAINT unsaved CHECK (subject NOT LIKE 'unsaved%' OR status <> 'MAIL_STATUS_SUCCESS')");
            try
            {
                Bootstrapper.Run();
                MessageService.Start();
                // One row for each of the three sending loops: a loop that ended would leave "after" unsent.
                for (var i = 0; i < 3; i++)
                {
                    Queue.Insert("recipient", "a@example.com", "subject", "unsaved" + i);
                }
                // Waits on the mail files rather than the rows, since those rows can never reach
                // success.
                Queue.WaitFor(() => Queue.Mail("unsaved0") != null && Queue.Mail("unsaved1") != null && Queue.Mail("unsaved2") != null);
                var after = Queue.Insert("recipient", "a@example.com", "subject", "after");
                Queue.WaitFor(() => Queue.State(after) == "MAIL_STATUS_SUCCESS 1");
            }
            finally
            {
                MessageService.Stop();
                // Dropped in finally so that later tests see the table without the constraint.
                Queue.Sql("ALTER TABLE msg_mail DROP CONSTRAINT unsaved");
            }
        }

        [Fact]
        public void ExpiryActiveOnRetryWaitAndRunLimitFollowTheClock()
        {
            var now = new DateTime(2030, 1, 1, 9, 0, 0);
            // The service reads this closure, so each later assignment to now moves its clock
            // without touching the real one.
            SystemTime.Now = () => now;
            try
            {
                // With expired_on one second in the past, this row should end MAIL_STASTU_EXPIRED
                // with no mail, while later only becomes active two minutes ahead.
                var expired = Queue.Insert("recipient", "a@example.com", "subject", "expired", "expired_on", now.AddSeconds(-1));
                var later = Queue.Insert("recipient", "a@example.com", "subject", "later", "active_on", now.AddMinutes(2));
                var malformed = Queue.Insert("recipient", "not an address", "subject", "malformed");
                Bootstrapper.Run();
                MessageService.Start();
                Queue.WaitFor(() => Queue.State(expired) == "MAIL_STASTU_EXPIRED 1" && Queue.State(malformed) == "MAIL_STATUS_FATAL_ERROR 1");
                // A second later, malformed is still on its first run, because the retry waits on
                // the faked clock, not on real time.
                Thread.Sleep(1000);
                Assert.Equal("MAIL_STATUS_FATAL_ERROR 1", Queue.State(malformed));
                Assert.Equal("MAIL_STATUS_SENDING 0", Queue.State(later));

                // Moving the clock one retry interval allows exactly one more attempt.
                now = now.AddMinutes(MessagerConst.ErrorIntervalMinute);
                Queue.WaitFor(() => Queue.State(malformed) == "MAIL_STATUS_FATAL_ERROR 2");
                Assert.Equal("MAIL_STATUS_SENDING 0", Queue.State(later));

                // Each step moves the clock one interval and gives the loops a real second to act.
                // The run count for malformed stops at MaxRunTimes however far the clock goes.
                for (var run = 3; run <= MessagerConst.MaxRunTimes + 1; run++)
                {
                    now = now.AddMinutes(MessagerConst.ErrorIntervalMinute);
                    Thread.Sleep(1000);
                }
                // By now the clock has moved MaxRunTimes intervals in all, and later is expected
                // to be sent once the clock is past its active_on time.
                Queue.WaitFor(() => Queue.State(later) == "MAIL_STATUS_SUCCESS 1");
                Assert.Equal("MAIL_STATUS_FATAL_ERROR " + MessagerConst.MaxRunTimes, Queue.State(malformed));
                Assert.Null(Queue.Mail("expired"));
                Assert.Null(Queue.Mail("malformed"));
            }
            finally
            {
                MessageService.Stop();
                // Restores the real clock for the tests that follow.
                SystemTime.Now = () => DateTime.Now;
            }
        }
    }
}
