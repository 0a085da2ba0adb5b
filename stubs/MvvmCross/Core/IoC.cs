// Stand-in for MvvmCross (not served by the package registry): the IoC container and the
// CreatableTypes() registration helpers that the Garsaza projects call, written from those callers.
using System.Collections.Concurrent;
using System.Reflection;
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        public static IMvxIoCProvider? IoCProvider { get; set; }
    }
}

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        object IoCConstruct(Type type);
        void RegisterSingleton(Type type, Func<object> constructor);
        void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class;
        void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
    }

    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly ConcurrentDictionary<Type, Lazy<object>> _singletons = new();

        public static IMvxIoCProvider Initialize() => Mvx.IoCProvider = new MvxIoCProvider();

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            if (_singletons.TryGetValue(type, out var singleton))
                return singleton.Value;

            // A concrete type that was never registered is built on the spot in this stub, and
            // only abstract or interface types throw, with InvalidOperationException; MvvmCross's
            // Resolve throws its own resolve exception for any type that is not registered.
            return type.IsAbstract || type.IsInterface
                ? throw new InvalidOperationException($"No implementation of {type.FullName} is registered")
                : IoCConstruct(type);
        }

        // Builds the type through its widest public constructor, resolving each parameter.
        public object IoCConstruct(Type type)
        {
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        public void RegisterSingleton(Type type, Func<object> constructor) => _singletons[type] = new Lazy<object>(constructor);

        public void RegisterSingleton<TInterface>(TInterface instance) where TInterface : class
            => RegisterSingleton(typeof(TInterface), () => instance);

        public void RegisterSingleton<TInterface>(Func<TInterface> constructor) where TInterface : class
            => RegisterSingleton(typeof(TInterface), constructor);

        public void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterSingleton<TInterface>((TInterface)IoCConstruct(typeof(TType)));

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterSingleton(typeof(TInterface), () => IoCConstruct(typeof(TType)));
    }

    public class ServiceTypeAndImplementationTypePair
    {
        public ServiceTypeAndImplementationTypePair(Type[] serviceTypes, Type implementationType)
        {
            ServiceTypes = serviceTypes;
            ImplementationType = implementationType;
        }

        public Type[] ServiceTypes { get; }

        public Type ImplementationType { get; }
    }

    public static class MvxTypeExtensions
    {
        public static IEnumerable<Type> CreatableTypes(this Assembly assembly)
            => assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.GetConstructors().Length > 0);

        public static IEnumerable<Type> EndingWith(this IEnumerable<Type> types, string suffix)
            => types.Where(t => t.Name.EndsWith(suffix, StringComparison.Ordinal));

        public static IEnumerable<ServiceTypeAndImplementationTypePair> AsInterfaces(this IEnumerable<Type> types)
            => types.Select(t => new ServiceTypeAndImplementationTypePair(t.GetInterfaces(), t));

        // One instance per implementation, built on the first Resolve of any of its interfaces.
        public static void RegisterAsLazySingleton(this IEnumerable<ServiceTypeAndImplementationTypePair> pairs)
        {
            var provider = Mvx.IoCProvider!;
            foreach (var pair in pairs)
            {
                var instance = new Lazy<object>(() => provider.IoCConstruct(pair.ImplementationType));
                foreach (var serviceType in pair.ServiceTypes)
                    provider.RegisterSingleton(serviceType, () => instance.Value);
            }
        }
    }

    public class MvxPropertyInjector
    {
    }

    public class MvxStringToTypeParser
    {
    }
}
