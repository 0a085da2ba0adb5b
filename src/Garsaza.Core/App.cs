/*
 * Sets up the MvvmCross application: Initialize registers the custom start object and then fills
 * the IoC container. Services are found by naming convention, and a few are also registered by
 * hand.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Garsaza.Core.Services;
using Garsaza.Core.Services.Interfaces;
using Garsaza.Core.ViewModels.Startup;

namespace Garsaza.Core;

public class App : MvxApplication<CustomAppStart.Parameter>
{
    public override void Initialize()
    {
        RegisterCustomAppStart<CustomAppStart>();
        RegisterDependencies();
    }

    public void RegisterDependencies()
    {
        // Every creatable class whose name ends in "Service" is registered under each interface it
        // implements. Each one is built on its first resolve and then reused.
        CreatableTypes()
            .EndingWith("Service")
            .AsInterfaces()
            .RegisterAsLazySingleton();

        var iocProvider = Mvx.IoCProvider!;
        // The messenger hub comes from a factory, so one instance is shared by every view model
        // that resolves IMvxMessenger, including through BaseViewModel's Services.
        iocProvider.RegisterSingleton<IMvxMessenger>(() => new MvxMessengerHub());
        iocProvider.ConstructAndRegisterSingleton<ISessionManager, SessionManager>();
        iocProvider.ConstructAndRegisterSingleton<Core.Services.Interfaces.IPushService, PushService>();
    }
}
