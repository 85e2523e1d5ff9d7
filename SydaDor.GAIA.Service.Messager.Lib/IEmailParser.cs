/*
 * Defines what a named parser receives and returns: a mail's id, subject, body, template id and
 * five segments go in, and an id, subject and body come out. ParserTaskHandler builds the
 * parameter from a queued parse task and hands it to ParserManager. Of the result, it copies only
 * Subject and Body into the mail it queues.
 */
namespace SydaDor.GAIA.Service.Messager.Lib
{
    /// <summary>
    ///     邮件解析器，按名称注册在 IoC 中
    /// </summary>
    public interface IEmailParser
    {
        ParsedMessage Process(ParserParameter msg);
    }

    /// <summary>
    ///     解析参数
    /// </summary>
    public class ParserParameter
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// TemplateId and Segment1-5 are copied unchanged from the queued task; only the parser
        /// gives them meaning.
        /// </summary>
        public string TemplateId { get; set; }
        public string Segment1 { get; set; }
        public string Segment2 { get; set; }
        public string Segment3 { get; set; }
        public string Segment4 { get; set; }
        public string Segment5 { get; set; }
    }

    /// <summary>
    ///     解析结果
    /// </summary>
    public class ParsedMessage
    {
        public string Id { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }
}
