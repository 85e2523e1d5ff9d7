/*
 * Exercises the task pools without the service loops: syncing rows from the table, routing them by
 * parser into MailTaskPool or ParserTaskPool, putting them back with MessagerProducer.Init,
 * finding a task by id, and console logging. The pools are shared singletons, so each test starts
 * from Queue.Reset followed by Init.
 */
using System;
using System.IO;
using SydaDor.GAIA.Service.Messager.Lib;
using Xunit;

namespace SydaDorGAIAServiceMessager.Tests
{
    public class PoolTests
    {
        public PoolTests()
        {
            Queue.Reset();
            MessagerProducer.Init();
        }

        [Fact]
        public void SyncRoutesRowsByParserTakesEachOnceAndInitPutsThemBack()
        {
            var plain = Queue.Insert("recipient", "a@example.com", "subject", "plain");
            var parsed = Queue.Insert("recipient", "a@example.com", "parser_name", "template", "template_id", "welcome");

            var rows = PersistentHelper.SyncDBToQueue();
            MessagerProducer.EnterPool(rows);
            Assert.Equal(2, rows.Count);
            // Each row is taken once, so a second sync right after the first finds nothing left to
            // take.
            Assert.Empty(PersistentHelper.SyncDBToQueue());
            // A row without parser_name goes to MailTaskPool as MAIL_STATUS_SENDING, and one with
            // a parser goes to ParserTaskPool as MAIL_STATUS_PARSING, keeping its parser and
            // template names.
            Assert.Equal("MAIL_STATUS_SENDING 0", Queue.State(plain));
            Assert.Equal("MAIL_STATUS_PARSING 0", Queue.State(parsed));
            Assert.Equal(plain, MailTaskPool.Instance().Read().Id);
            Assert.Null(MailTaskPool.Instance().Read());
            var parserTask = ParserTaskPool.Instance().Read();
            Assert.Equal(new[] { parsed, "template", "welcome" }, new[] { parserTask.Id, parserTask.ParserName, parserTask.TemplateId });

            // Init empties both pools and sets every taken row back to MAIL_STASTU_INIT with
            // run_times 0, so the next sync takes both rows again.
            MessagerProducer.Init();
            Assert.Equal(0, MailTaskPool.Instance().Count);
            Assert.Null(ParserTaskPool.Instance().Read());
            Assert.Equal("MAIL_STASTU_INIT 0", Queue.State(plain));
            Assert.Equal("MAIL_STASTU_INIT 0", Queue.State(parsed));
            Assert.Equal(2, PersistentHelper.SyncDBToQueue().Count);
        }

        [Fact]
        public void GetTaskByIdFindsTheTaskByGuidInEitherCase()
        {
            var id = Guid.NewGuid();
            // The stored id is upper case while the lookup passes a Guid, so the match must not
            // depend on the case of the string.
            var task = new MailTask { Id = id.ToString().ToUpperInvariant() };
            MailTaskPool.Instance().Add(task);
            MailTaskPool.Instance().Add(new MailTask { Id = Guid.NewGuid().ToString() });

            Assert.Same(task, MailTaskPool.Instance().GetTaskById(id));
            Assert.Null(MailTaskPool.Instance().GetTaskById(Guid.NewGuid()));
        }

        [Fact]
        public void LogHelperWritesUnderTheModuleAndSwallowsFailures()
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                LogHelper.Info("sub", "run {0}", 2);
                // This format names an argument that is not given, and the test passes only if
                // that failure stays inside LogHelper.
                LogHelper.Warning("sub", "{1}", "a format with no second argument");
            }
            finally
            {
                Console.SetOut(console);
            }
            // Lines take the form module / sub: message, with the format arguments filled in.
            Assert.Contains(Constants.LogAppModule + " / sub: run 2", output.ToString());
        }
    }
}
