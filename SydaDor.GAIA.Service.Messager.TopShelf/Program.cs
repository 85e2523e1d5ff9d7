/*
 * Configures and runs a Topshelf service host around TopShelfHost, with the host's start and stop
 * events calling its Start and Stop methods. The service name, display name and description come
 * from appSettings keys, and each falls back to a built-in constant when its key is missing or
 * empty. The service runs as LocalSystem and is installed with manual start.
 */
using System.Configuration;

using SydaDor.GAIA.Infrastructure;

using Topshelf;

namespace SydaDor.GAIA.Service.Messager.TopShelf {
    public class Program {

        private const string SERVICE_NAME = "SydaDorGAIAServiceMessager";
        private const string DISPLAY_NAME = "SydaDor.GAIA.Service.Messager";
        private const string SERVICE_DESC = "Messager Service Topshelf Host";

        /// <summary>
        /// Reads the "ServiceName" app setting; a missing key (null) or an empty value both fall
        /// back to SERVICE_NAME, so a blank config entry never yields an empty name.
        /// </summary>
        private static string ServiceName {
            get {
                string setting = ConfigurationManager.AppSettings[ "ServiceName" ];
                if ( !string.IsNullOrEmpty(setting) ) {
                    return setting;
                }
                else {
                    return SERVICE_NAME;
                }
            }
        }

        /// <summary>
        /// Same fallback rule as ServiceName, using the "DisplayName" key and DISPLAY_NAME.
        /// </summary>
        private static string DisplayName {
            get {
                string setting = ConfigurationManager.AppSettings[ "DisplayName" ];
                if ( !string.IsNullOrEmpty(setting) ) {
                    return setting;
                }
                else {
                    return DISPLAY_NAME;
                }
            }
        }

        /// <summary>
        /// Same fallback rule, using the "ServiceDesc" key and SERVICE_DESC.
        /// </summary>
        private static string ServiceDesc {
            get {
                string setting = ConfigurationManager.AppSettings[ "ServiceDesc" ];
                if ( !string.IsNullOrEmpty(setting) ) {
                    return setting;
                }
                else {
                    return SERVICE_DESC;
                }
            }
        }

        public static void Main() {
            // HostFactory.Run reads the command line and blocks while the host runs, either as a
            // console process or as an installed Windows service.
            HostFactory.Run(
                x =>
                {
                    x.Service<TopShelfHost>(
                        s =>
                        {
                            // The host-name argument passed to the factory is ignored; a fresh
                            // TopShelfHost is returned.
                            s.ConstructUsing(
                                name =>
                                {
                                    return new TopShelfHost();
                                }
                                );
                            s.WhenStarted(
                                tc =>
                                {
                                    tc.Start();
                                }
                                );
                            s.WhenStopped(
                                tc =>
                                {
                                    tc.Stop();
                                }
                                );
                        }
                    );

                    x.RunAsLocalSystem();
                    x.SetServiceName(ServiceName);
                    x.SetDisplayName(DisplayName);
                    x.SetDescription(ServiceDesc);
                    // Only affects installation: the service is registered with a manual start
                    // type rather than an automatic one.
                    x.StartManually();
                }
            );
        }

    }
}
