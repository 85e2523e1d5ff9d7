// Stand-in for the GAIA framework's EmailMessage: the members the messager reads and writes.
using System;

namespace SydaDor.GAIA.DomainObjects
{
    public class EmailMessage
    {
        public string Id { get; set; }
        public string AppModule { get; set; }
        public string[] Recipient { get; set; }
        public string[] CC { get; set; }
        public string[] BCC { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string FileGroupId { get; set; }
        public string SmtpServerId { get; set; }
        public DateTime? ActiveOn { get; set; }
        public DateTime? ExpiredOn { get; set; }
        public string ParserName { get; set; }
        public string TemplateId { get; set; }
        public string Segment1 { get; set; }
        public string Segment2 { get; set; }
        public string Segment3 { get; set; }
        public string Segment4 { get; set; }
        public string Segment5 { get; set; }
    }
}
