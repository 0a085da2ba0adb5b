/*
 * Chooses the app's first screen from the session state. NavigateByPush first saves any push
 * payload as JSON in secure storage under PushData.Key, then falls through to
 * NavigateToFirstViewModel. That method opens AuthViewModel when no session is current and
 * MainViewModel otherwise, and logs which branch it took. All services sit in LazyResolve wrappers
 * and are read through Value.
 */
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Garsaza.Core.Primitives;
using Garsaza.Core.Services.Interfaces;
using Garsaza.Core.Utilities.Interfaces;
using Garsaza.Core.Utilities.Primitives;
using Garsaza.Core.ViewModels.Auth;
using Garsaza.Core.ViewModels.Main;
using Newtonsoft.Json;

namespace Garsaza.Core.Navigation;

public static class GlobalNavigationService
{
    private static readonly LazyResolve<IMvxNavigationService> _lazyNavigationService = new();
    private static readonly LazyResolve<ISecureValueStorage> _lazySecureStorage = new();
    private static readonly LazyResolve<ISessionManager> _lazySessionManager = new();
    private static readonly LazyResolve<ILoggingProcessor> _lazyLoggingProcessor = new();

    public static async Task NavigateByPush(PushData pushData)
    {
        if (pushData != null)
        {
            // A null payload writes nothing, so a payload saved earlier stays in storage.
            var json = JsonConvert.SerializeObject(pushData);

            _lazySecureStorage.Value.Add(PushData.Key, json);
        }

        await NavigateToFirstViewModel();
    }

    public static async Task NavigateToFirstViewModel()
    {
        // Only whether a session exists decides the screen; its cookies and timestamps are not
        // checked here.
        if (_lazySessionManager.Value.Current == null)
        {
            _lazyLoggingProcessor.Value.Log(new LogModel(Guid.NewGuid(), "_sessionManager.Current == null"));

            await _lazyNavigationService.Value.Navigate<AuthViewModel>();
        }
        else
        {
            _lazyLoggingProcessor.Value.Log(new LogModel(Guid.NewGuid(), "Navigation to MainViewModel"));

            await _lazyNavigationService.Value.Navigate<MainViewModel>();
        }
    }
}
