// Stand-in for Topshelf, which no registry here serves: just the members Program.cs calls.
// It runs the service in the console only: start, wait for Ctrl+C, stop. No install and no
// Windows service control.
using System;
using System.Threading;

namespace Topshelf
{
    public static class HostFactory
    {
        /// <summary>
        /// Reads no command line here, unlike Topshelf, whose Run also handles commands such as
        /// install and uninstall.
        /// </summary>
        public static void Run(Action<HostConfigurator> configure)
        {
            var host = new HostConfigurator();
            configure(host);
            Console.WriteLine("Service name: {0}", host.ServiceName);
            Console.WriteLine("Display name: {0}", host.DisplayName);
            Console.WriteLine("Description: {0}", host.Description);
            host.RunUntilCancelled();
        }
    }

    public class HostConfigurator
    {
        private Action<string> runUntilCancelled;

        internal string ServiceName { get; private set; }
        internal string DisplayName { get; private set; }
        internal string Description { get; private set; }

        public void Service<T>(Action<ServiceConfigurator<T>> configure) where T : class
        {
            var service = new ServiceConfigurator<T>();
            configure(service);
            runUntilCancelled = service.RunUntilCancelled;
        }

        /// <summary>
        /// Empty here, unlike Topshelf, where they set the account and start mode used at install.
        /// </summary>
        public void RunAsLocalSystem() { }
        public void StartManually() { }
        public void SetServiceName(string name) { ServiceName = name; }
        public void SetDisplayName(string name) { DisplayName = name; }
        public void SetDescription(string description) { Description = description; }

        internal void RunUntilCancelled()
        {
            runUntilCancelled(ServiceName);
        }
    }

    public class ServiceConfigurator<T> where T : class
    {
        private Func<string, T> factory;
        private Action<T> start;
        private Action<T> stop;

        public void ConstructUsing(Func<string, T> factory) { this.factory = factory; }
        public void WhenStarted(Action<T> start) { this.start = start; }
        public void WhenStopped(Action<T> stop) { this.stop = stop; }

        internal void RunUntilCancelled(string name)
        {
            var service = factory(name);
            start(service);
            var cancelled = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                cancelled.Set();
            };
            Console.WriteLine("Running, press Ctrl+C to stop.");
            cancelled.WaitOne();
            stop(service);
        }
    }
}
