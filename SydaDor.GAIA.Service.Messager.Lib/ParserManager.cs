/*
 * Looks up the IEmailParser registered under the given name and runs it on msg; when the lookup or
 * the parse throws, it logs the exception and returns null.
 */
using SydaDor.GAIA.Infrastructure;
namespace SydaDor.GAIA.Service.Messager.Lib
{
    public class ParserManager
    {
        public static ParsedMessage Process(string parser, ParserParameter msg)
        {
            ParsedMessage pm = null;
            try
            {
                pm = IoC.Resolve<IEmailParser>(parser).Process(msg);
            }
            catch (System.Exception ex)
            {
                LogHelper.Exception("Mail Messager Service", ex);
            }
            return pm;
        }
    }
}
