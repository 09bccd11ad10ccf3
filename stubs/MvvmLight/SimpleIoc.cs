// Stand-in for MvvmLight's GalaSoft.MvvmLight.Ioc.SimpleIoc, which no registry serves: a small container that creates
// each registered type once (by factory or by its public constructor, resolving the constructor's arguments) and that
// also serves as the service locator. Only the members the project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ServiceLocation;

namespace GalaSoft.MvvmLight.Ioc
{
    /// <summary>
    /// Maps each registered type to a factory and caches the first instance it builds; Create
    /// resolves the chosen constructor's arguments through GetInstance.
    /// </summary>
    public class SimpleIoc : IServiceLocator
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public static SimpleIoc Default { get; } = new SimpleIoc();

        public void Register<TClass>() where TClass : class
        {
            Register<TClass, TClass>();
        }

        public void Register<TInterface, TClass>() where TClass : class, TInterface
        {
            lock (_factories)
            {
                _factories[typeof(TInterface)] = () => Create(typeof(TClass));
                _instances.Remove(typeof(TInterface));
            }
        }

        public void Register<TClass>(Func<TClass> factory) where TClass : class
        {
            lock (_factories)
            {
                _factories[typeof(TClass)] = factory;
                _instances.Remove(typeof(TClass));
            }
        }

        public bool IsRegistered<TClass>()
        {
            lock (_factories)
            {
                return _factories.ContainsKey(typeof(TClass));
            }
        }

        public TService GetInstance<TService>()
        {
            return (TService)GetInstance(typeof(TService));
        }

        public TService GetInstance<TService>(string key)
        {
            // The key is ignored, so every key gives the same instance, unlike MvvmLight, which
            // keeps one instance per key.
            return GetInstance<TService>();
        }

        public object GetInstance(Type serviceType)
        {
            Func<object> factory;
            lock (_factories)
            {
                if (_instances.TryGetValue(serviceType, out var instance))
                {
                    return instance;
                }

                if (!_factories.TryGetValue(serviceType, out factory))
                {
                    throw new CommonServiceLocator.ActivationException($"Type not found in cache: {serviceType.FullName}.");
                }
            }

            var created = factory();
            lock (_factories)
            {
                if (_instances.TryGetValue(serviceType, out var instance))
                {
                    return instance;
                }

                _instances[serviceType] = created;
                return created;
            }
        }

        public object GetInstance(Type serviceType, string key)
        {
            return GetInstance(serviceType);
        }

        public IEnumerable<object> GetAllInstances(Type serviceType)
        {
            lock (_factories)
            {
                return _instances.Where(i => serviceType.IsAssignableFrom(i.Key)).Select(i => i.Value).ToList();
            }
        }

        public IEnumerable<TService> GetAllInstances<TService>()
        {
            return GetAllInstances(typeof(TService)).Cast<TService>();
        }

        public object GetService(Type serviceType)
        {
            return GetInstance(serviceType);
        }

        private object Create(Type type)
        {
            // Picks the constructor with the fewest parameters, unlike MvvmLight, which wants one
            // public constructor or one marked PreferredConstructor.
            var constructor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
