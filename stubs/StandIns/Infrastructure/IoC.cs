// Stand-in for the GAIA framework's IoC container: named registration and Resolve<T>(name).
// An unknown name throws.
using System;
using System.Collections.Generic;

namespace SydaDor.GAIA.Infrastructure
{
    public static class IoC
    {
        private static readonly Dictionary<string, object> registrations = new Dictionary<string, object>();

        public static void Register<T>(string name, T instance) where T : class
        {
            lock (registrations)
            {
                registrations[Key<T>(name)] = instance;
            }
        }

        public static T Resolve<T>(string name) where T : class
        {
            lock (registrations)
            {
                object instance;
                if (!registrations.TryGetValue(Key<T>(name), out instance))
                {
                    throw new InvalidOperationException(string.Format("No {0} is registered as \"{1}\".", typeof(T).Name, name));
                }
                return (T)instance;
            }
        }

        private static string Key<T>(string name)
        {
            return typeof(T).FullName + "/" + name;
        }
    }
}
