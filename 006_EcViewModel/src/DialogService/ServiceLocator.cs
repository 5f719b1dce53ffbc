using System;
using System.Collections.Generic;

namespace EcViewModel.DialogService
{
    /// <summary>
    /// Holds one instance per registered service interface.
    /// </summary>
    public static class ServiceLocator
    {
        /// <summary>
        /// Keyed by the interface type. Every access takes the lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<Type, object> Services = new Dictionary<Type, object>();

        public static void RegisterSingleton<TInterface, TImplementation>()
            where TImplementation : TInterface, new()
        {
            lock (Services)
            {
                // Registering again replaces the previous instance with a new one.
                Services[typeof(TInterface)] = new TImplementation();
            }
        }

        public static void UnRegisterSingleton<TInterface, TImplementation>()
            where TImplementation : TInterface, new()
        {
            lock (Services)
            {
                object service;
                // Removes the entry only when it is an instance of TImplementation; an entry of
                // another implementation stays.
                if (Services.TryGetValue(typeof(TInterface), out service) && service is TImplementation)
                    Services.Remove(typeof(TInterface));
            }
        }

        public static T Resolve<T>()
        {
            lock (Services)
            {
                object service;
                // An unregistered type throws instead of returning null.
                if (!Services.TryGetValue(typeof(T), out service))
                    throw new InvalidOperationException("No service registered for " + typeof(T).FullName);
                return (T)service;
            }
        }
    }
}
