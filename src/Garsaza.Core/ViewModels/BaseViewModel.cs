/*
 * Base view models. The plain base gives a bindable IsLoading flag and lazily resolved navigation,
 * dialog and messenger services. Generic subclasses add a typed Prepare parameter or an awaited
 * result. The result variant cancels a pending close when its view is destroyed.
 */
using Garsaza.Core.Extensions;
using Garsaza.Core.Models.AlertDialog;
using Garsaza.Core.Utilities;
using Garsaza.Core.Utilities.Interfaces;
using Garsaza.Core.Utilities.Primitives;
using Garsaza.Core.ViewModels.Interfaces;
using Garsaza.Core.ViewModels.Meta;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Garsaza.Core.ViewModels;

public abstract class BaseViewModel : MvxViewModel, IBaseViewModel, IViewModelServicesProvider
{
    /// <summary>
    /// Each dependency is resolved from the container on its first use, not when the view model is
    /// built.
    /// </summary>
    private class ServicePack : IViewModelServices
    {
        private readonly
            Lazy<MvvmCross.Navigation.IMvxNavigationService>
            _lazyNavigationService = new LazyResolve<MvvmCross.Navigation.IMvxNavigationService>();

        private readonly Lazy<IAlertDialogProcessor> _lazyNotificationService = new LazyResolve<IAlertDialogProcessor>();
        private readonly Lazy<IMvxMessenger> _lazyMessengerService = new LazyResolve<IMvxMessenger>();
        public MvvmCross.Navigation.IMvxNavigationService Navigation => _lazyNavigationService.Value;
        public IAlertDialogProcessor Notification => _lazyNotificationService.Value;
        public IMvxMessenger Messenger => _lazyMessengerService.Value;
    }

    private bool _isLoading;

    public bool IsLoading
    {
        get => _isLoading;
        set
        {
            if (_isLoading != value)
            {
                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }
    }

    public void SwitchLoadingState(bool isLoading)
    {
        IsLoading = isLoading;
    }

    /// <summary>
    /// Each view model instance gets its own ServicePack, but the objects it resolves come from the
    /// shared container.
    /// </summary>
    public IViewModelServices Services { get; } = new ServicePack();
}

public abstract class BaseViewModel<TParameter> : BaseViewModel, MvvmCross.ViewModels.IMvxViewModel<TParameter>
{
    /// <summary>
    /// Subclasses receive the navigation parameter here before Initialize runs.
    /// </summary>
    public abstract void Prepare(TParameter parameter);
}

public abstract class BaseViewModelResult<TResult> : BaseViewModel, MvvmCross.ViewModels.IMvxViewModelResult<TResult>
{
    private TaskCompletionSource<object>? _closeCompletionSource;

    public TaskCompletionSource<object>? CloseCompletionSource
    {
        get => _closeCompletionSource;
        set
        {
            if (Equals(_closeCompletionSource, value))
            {
                return;
            }

            _closeCompletionSource = value;
            RaisePropertyChanged(nameof(CloseCompletionSource));
        }
    }

    public override void ViewDestroy(bool viewFinishing = true)
    {
        // When the view finishes while the result is still pending, the source is cancelled so a
        // caller awaiting the result is not left waiting.
        if (viewFinishing
            && CloseCompletionSource?.Task.IsCompleted == false
            && !CloseCompletionSource.Task.IsFaulted)
        {
            CloseCompletionSource?.TrySetCanceled();
        }

        base.ViewDestroy(viewFinishing);
    }
}

public abstract class BaseViewModel<TParameter, TResult>
    : BaseViewModelResult<TResult>, MvvmCross.ViewModels.IMvxViewModel<TParameter, TResult>
{
    public abstract void Prepare(TParameter parameter);
}
