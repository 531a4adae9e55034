// Stand-in for GalaSoft.MvvmLight.Ioc.SimpleIoc: a container of registered classes, each created once by its parameterless constructor when first asked for; it is CommonServiceLocator's IServiceLocator.
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;

namespace GalaSoft.MvvmLight.Ioc
{
    public class SimpleIoc : ServiceLocatorImplBase
    {
        public static SimpleIoc Default { get; } = new SimpleIoc();

        // Registered class -> its instance (null until first asked for).
        private readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private readonly object sync = new object();

        public void Register<TClass>() where TClass : class
        {
            lock (sync)
            {
                instances[typeof(TClass)] = null;
            }
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            lock (sync)
            {
                if (!instances.TryGetValue(serviceType, out var instance))
                    throw new InvalidOperationException("Type not registered in SimpleIoc: " + serviceType.FullName);

                return instances[serviceType] = instance ?? Activator.CreateInstance(serviceType);
            }
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            lock (sync)
            {
                return instances.TryGetValue(serviceType, out var instance) && instance != null ? new[] { instance } : Enumerable.Empty<object>();
            }
        }
    }
}
