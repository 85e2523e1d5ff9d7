using System.Configuration;
using SydaDor.GAIA.Infrastructure;
using SydaDor.GAIA.Service.Messager.Lib;

namespace SydaDor.GAIA.Service.Messager.TopShelf {
    /// <summary>
    /// Registers the sender, the HTTP form and the configured parsers in IoC before the service starts.
    /// </summary>
    public static class Bootstrapper {

        public static void Run() {
            IoC.Register<IEmailSender>("sendermail", new SmtpEmailSender());
            IoC.Register<IHttpForm>("Base", new HttpForm());
            // "Parsers" holds name=remote url pairs separated by ';', one WebApiParser each.
            string parsers = ConfigurationManager.AppSettings[ "Parsers" ] ?? string.Empty;
            foreach ( string parser in parsers.Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries) ) {
                string[] pair = parser.Split(new[] { '=' }, 2);
                IoC.Register<IEmailParser>(pair[ 0 ].Trim(), new WebApiParser(pair[ 1 ].Trim()));
            }
        }

    }
}
