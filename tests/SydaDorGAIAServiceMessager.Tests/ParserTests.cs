/*
 * Checks the template parsing path end to end. A local mapping server serves templates.json, and
 * the hosted service sends a queued row whose parser fills a template. A row naming an unknown
 * parser is retried up to the limit and never written out. A second test calls
 * ParserManager.Process directly.
 */
using System;
using SydaDor.GAIA.Service.Messager.Lib;
using SydaDor.GAIA.Service.Messager.TopShelf;
using Xunit;

namespace SydaDorGAIAServiceMessager.Tests
{
    public class ParserTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this server is created and started per
        /// test and stopped again in Dispose.
        /// </summary>
        private readonly MappingServer.MappingServer mapping = new MappingServer.MappingServer("http://127.0.0.1:5391/", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "templates.json"));

        public ParserTests()
        {
            Queue.Reset();
            mapping.Start();
            // Runs after the table is emptied and the server is started, and before any host is
            // started.
            Bootstrapper.Run();
        }

        public void Dispose()
        {
            mapping.Stop();
        }

        [Fact]
        public void ParsedMailIsSentAndAnUnknownParserNever()
        {
            var host = new TopShelfHost();
            host.Start();
            try
            {
                var known = Queue.Insert("recipient", "a@example.com", "subject", "queued", "body", "queued body",
                    "parser_name", "template", "template_id", "welcome", "segment1", "Ann", "segment2", "A-7", "segment3", "Bye");
                var unknown = Queue.Insert("recipient", "a@example.com", "subject", "unparsed", "parser_name", "missing");
                // The known row succeeds on its first run, while the unknown one ends in
                // MAIL_STATUS_SEND_FAIL with run_times at MessagerConst.MaxRunTimes.
                Queue.WaitFor(() => Queue.State(known) == "MAIL_STATUS_SUCCESS 1"
                    && Queue.State(unknown) == "MAIL_STATUS_SEND_FAIL " + MessagerConst.MaxRunTimes);
                // The sent subject is the template's, not the queued one, and the body is built
                // from the three segment values.
                Assert.EndsWith("\n\nDear Ann,\r\nyour account A-7 is ready.\r\nBye", Queue.Mail("Welcome, Ann"));
                Assert.Null(Queue.Mail("unparsed"));
            }
            finally
            {
                host.Stop();
            }
        }

        [Fact]
        public void WebApiParserKeepsTheQueuedTextWhenTheTemplateIsUnknown()
        {
            var parameter = new ParserParameter { Id = "1", Subject = "queued", Body = "queued body", TemplateId = "none" };

            var parsed = ParserManager.Process("template", parameter);

            Assert.Equal(new[] { "1", "queued", "queued body" }, new[] { parsed.Id, parsed.Subject, parsed.Body });
            // An unknown parser name gives null, whereas an unknown template id keeps the queued
            // text.
            Assert.Null(ParserManager.Process("missing", parameter));
        }
    }
}
