// Stand-in for GalaSoft.MvvmLight.Ioc.SimpleIoc: a container of registered classes, one instance per class and key, built with their constructor's parameters resolved from the container; it is CommonServiceLocator's IServiceLocator.
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;

namespace GalaSoft.MvvmLight.Ioc
{
    public class SimpleIoc : ServiceLocatorImplBase
    {
        public static SimpleIoc Default { get; } = new SimpleIoc();

        // Registered class -> its instances by key (the default instance under "").
        private readonly Dictionary<Type, Dictionary<string, object>> instances = new Dictionary<Type, Dictionary<string, object>>();
        private readonly object sync = new object();

        public void Register<TClass>() where TClass : class
        {
            lock (sync)
            {
                instances[typeof(TClass)] = new Dictionary<string, object>();
            }
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            lock (sync)
            {
                if (!instances.TryGetValue(serviceType, out var byKey))
                    throw new InvalidOperationException("Type not registered in SimpleIoc: " + serviceType.FullName);

                if (!byKey.TryGetValue(key ?? string.Empty, out var instance))
                {
                    var constructor = serviceType.GetConstructors().OrderBy(c => c.GetParameters().Length).First();
                    instance = constructor.Invoke(constructor.GetParameters().Select(p => DoGetInstance(p.ParameterType, null)).ToArray());
                    byKey[key ?? string.Empty] = instance;
                }
                return instance;
            }
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            lock (sync)
            {
                return instances.TryGetValue(serviceType, out var byKey) ? byKey.Values.ToList() : new List<object>();
            }
        }
    }
}
