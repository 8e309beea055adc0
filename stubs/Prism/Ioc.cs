// Stand-in for Prism.Ioc and Prism.Unity (Prism is not served by the package registry here): the
// container interfaces and their extension methods, handed on to the Unity container package.
using System;
using Unity;
using Unity.Lifetime;

namespace Prism.Ioc
{
    /// <summary>
    /// The generic extensions pass typeof arguments and a null name to the interface methods.
    /// UnityContainerExtension hands each call to one Unity container, which holds the extension
    /// itself under both interfaces, so anything it builds can take either in its constructor.
    /// </summary>
    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        IContainerRegistry Register(Type from, Type to, string name);
    }

    public interface IContainerProvider
    {
        object Resolve(Type type, string name);

        bool IsRegistered(Type type, string name);
    }

    public static class IContainerRegistryExtensions
    {
        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry containerRegistry, T instance)
        {
            return containerRegistry.RegisterInstance(typeof(T), instance);
        }

        public static IContainerRegistry Register<T>(this IContainerRegistry containerRegistry)
        {
            return containerRegistry.Register(typeof(T), typeof(T), null);
        }

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry containerRegistry) where TTo : TFrom
        {
            return containerRegistry.RegisterSingleton(typeof(TFrom), typeof(TTo));
        }

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry containerRegistry)
        {
            return containerRegistry.RegisterSingleton(typeof(T), typeof(T));
        }
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider)
        {
            return (T)provider.Resolve(typeof(T), null);
        }
    }

    /// <summary>
    /// The container a host builds: registrations and resolution go to a Unity container, which
    /// also creates unregistered concrete classes anew, as under Prism.
    /// </summary>
    public class UnityContainerExtension : IContainerRegistry, IContainerProvider
    {
        private readonly IUnityContainer _container = new UnityContainer();

        public UnityContainerExtension()
        {
            _container.RegisterInstance<IContainerRegistry>(this);
            _container.RegisterInstance<IContainerProvider>(this);
        }

        public IContainerRegistry RegisterInstance(Type type, object instance)
        {
            _container.RegisterInstance(type, instance);
            return this;
        }

        public IContainerRegistry RegisterSingleton(Type from, Type to)
        {
            _container.RegisterType(from, to, new ContainerControlledLifetimeManager());
            return this;
        }

        public IContainerRegistry Register(Type from, Type to, string name)
        {
            _container.RegisterType(from, to, name);
            return this;
        }

        public object Resolve(Type type, string name)
        {
            return _container.Resolve(type, name);
        }

        public bool IsRegistered(Type type, string name)
        {
            return _container.IsRegistered(type, name);
        }
    }
}
