// Stand-in for Caliburn.Micro's SimpleContainer and IoC (3.x-style API): a small working dependency-injection container.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Caliburn.Micro
{
    public class SimpleContainer
    {
        private class Entry
        {
            public Type Service;
            public string Key;
            public Func<SimpleContainer, object> Create;
        }

        private readonly List<Entry> entries = new List<Entry>();
        private readonly object sync = new object();

        public void RegisterInstance(Type service, string key, object implementation) =>
            RegisterHandler(service, key, c => implementation);

        public void RegisterPerRequest(Type service, string key, Type implementation) =>
            RegisterHandler(service, key, c => c.BuildInstance(implementation));

        public void RegisterSingleton(Type service, string key, Type implementation)
        {
            object singleton = null;
            var gate = new object();
            RegisterHandler(service, key, c => { lock (gate) return singleton ??= c.BuildInstance(implementation); });
        }

        public void RegisterHandler(Type service, string key, Func<SimpleContainer, object> handler)
        {
            lock (sync) entries.Add(new Entry { Service = service, Key = key, Create = handler });
        }

        public bool HasHandler(Type service, string key) => Find(service, key).Any();

        private List<Entry> Find(Type service, string key)
        {
            lock (sync) return entries.Where(e => e.Service == service && e.Key == key).ToList();
        }

        public object GetInstance(Type service, string key)
        {
            var found = Find(service, key);
            if (found.Count > 0) return found[found.Count - 1].Create(this);
            if (service == null) return null;
            if (service.IsGenericType && service.GetGenericTypeDefinition() == typeof(IEnumerable<>))
            {
                var all = GetAllInstances(service.GetGenericArguments()[0]).ToArray();
                var typed = Array.CreateInstance(service.GetGenericArguments()[0], all.Length);
                Array.Copy(all, typed, all.Length);
                return typed;
            }
            return null;
        }

        public IEnumerable<object> GetAllInstances(Type service) => Find(service, null).Select(e => e.Create(this)).ToList();

        public void BuildUp(object instance)
        {
            foreach (var property in instance.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                         .Where(p => p.CanWrite && p.PropertyType.IsInterface))
            {
                var value = GetInstance(property.PropertyType, null);
                if (value != null) property.SetValue(instance, value);
            }
        }

        // Builds the type through its greediest constructor whose parameters all resolve.
        protected object BuildInstance(Type type)
        {
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var parameters = ctor.GetParameters();
                var args = new object[parameters.Length];
                var ok = true;
                for (var i = 0; i < parameters.Length && ok; i++)
                {
                    var p = parameters[i];
                    args[i] = GetInstance(p.ParameterType, null);
                    if (args[i] == null)
                    {
                        if (p.HasDefaultValue) args[i] = p.DefaultValue;
                        else ok = false;
                    }
                }
                if (!ok) continue;
                var instance = ctor.Invoke(args);
                BuildUp(instance);
                return instance;
            }
            throw new InvalidOperationException($"SimpleContainer: no constructor of {type} whose parameters can be resolved.");
        }
    }

    public static class ContainerExtensions
    {
        public static SimpleContainer Singleton<TImplementation>(this SimpleContainer container, string key = null)
        {
            container.RegisterSingleton(typeof(TImplementation), key, typeof(TImplementation));
            return container;
        }

        public static SimpleContainer Singleton<TService, TImplementation>(this SimpleContainer container, string key = null) where TImplementation : TService
        {
            container.RegisterSingleton(typeof(TService), key, typeof(TImplementation));
            return container;
        }

        public static SimpleContainer PerRequest<TService, TImplementation>(this SimpleContainer container, string key = null) where TImplementation : TService
        {
            container.RegisterPerRequest(typeof(TService), key, typeof(TImplementation));
            return container;
        }

        public static SimpleContainer Instance<TService>(this SimpleContainer container, TService instance)
        {
            container.RegisterInstance(typeof(TService), null, instance);
            return container;
        }

        public static SimpleContainer Handler<TService>(this SimpleContainer container, Func<SimpleContainer, object> handler)
        {
            container.RegisterHandler(typeof(TService), null, handler);
            return container;
        }

        public static TService GetInstance<TService>(this SimpleContainer container, string key = null) =>
            (TService)container.GetInstance(typeof(TService), key);

        public static IEnumerable<TService> GetAllInstances<TService>(this SimpleContainer container) =>
            container.GetAllInstances(typeof(TService)).Cast<TService>();
    }

    // Static service locator; the bootstrapper points these delegates at its container.
    public static class IoC
    {
        public static Func<Type, string, object> GetInstance = (service, key) => throw new InvalidOperationException("IoC is not initialized.");
        public static Func<Type, IEnumerable<object>> GetAllInstances = service => throw new InvalidOperationException("IoC is not initialized.");
        public static Action<object> BuildUp = instance => throw new InvalidOperationException("IoC is not initialized.");

        public static T Get<T>(string key = null) => (T)GetInstance(typeof(T), key);

        public static IEnumerable<T> GetAll<T>() => GetAllInstances(typeof(T)).Cast<T>();
    }
}
