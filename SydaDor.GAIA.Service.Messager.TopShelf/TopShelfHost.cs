/*
 * Links Topshelf's start and stop callbacks to the messaging library. Start runs the Bootstrapper
 * and then starts MessageService, and Stop stops MessageService, with log entries before and after
 * each step.
 */
using System;
using SydaDor.GAIA.Infrastructure;
using SydaDor.GAIA.Service.Messager.Lib;

namespace SydaDor.GAIA.Service.Messager.TopShelf {
    public class TopShelfHost {

        private string subAppModule = "Mail Messager Service";

        public TopShelfHost() {
        }

        /// <summary>
        /// There is no catch here, so a failure in Bootstrapper.Run or MessageService.Start reaches
        /// Topshelf and the start fails.
        /// </summary>
        public void Start() {
            Bootstrapper.Run();
            Log.Info(Constants.LogAppModule,subAppModule,"开始启动邮件服务");
            MessageService.Start();
            Log.Info(Constants.LogAppModule,subAppModule,"邮件服务启动完毕");
        }

        public void Stop() {
            // Errors while stopping are logged and swallowed, so Topshelf still treats the stop as
            // complete.
            try {
                Log.Info(Constants.LogAppModule,subAppModule,"开始关闭邮件服务");
                MessageService.Stop();
                Log.Info(Constants.LogAppModule,subAppModule,"关闭邮件服务完成");
            }
            catch ( Exception ex ) {
                Log.Exception(Constants.LogAppModule,subAppModule,ex);
            }
        }

    }
}
