/*
 * Registers the network-layer services with the MvvmCross container as lazy singletons, each built
 * on first resolve and then shared.
 */
using Garsaza.Api.Interfaces;
using Garsaza.Core.Utilities.Interfaces;
using Garsaza.SharedNetwork.Api;
using Garsaza.SharedNetwork.Utilities.Logging;
using MvvmCross.IoC;

namespace Garsaza.SharedNetwork;

public static class SharedNetwork
{
    public static void RegisterDependencies(IMvxIoCProvider provider)
    {
        // AuthApi's ISessionManager argument is resolved from the container at that point, so it
        // must be registered too.
        provider.LazyConstructAndRegisterSingleton<IAuthApi, AuthApi>();
        provider.LazyConstructAndRegisterSingleton<IGarsazaApi, GarsazaApi>();

        provider.LazyConstructAndRegisterSingleton<ILoggingProcessor, LoggingProcessor>();
    }
}
