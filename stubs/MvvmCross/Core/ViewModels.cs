// Stand-in for MvvmCross (not served by the package registry): view models, the application and its
// start, navigation, commands, value converters and the messenger, as the Garsaza projects call them.
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.ViewModels
{
    public interface IMvxViewModel
    {
        Task? InitializeTask { get; set; }
        Task Initialize();
        void ViewAppeared();
        void ViewDestroy(bool viewFinishing = true);
    }

    public interface IMvxViewModel<TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public interface IMvxViewModelResult<TResult> : IMvxViewModel
    {
        TaskCompletionSource<object>? CloseCompletionSource { get; set; }
    }

    public interface IMvxViewModel<TParameter, TResult> : IMvxViewModel<TParameter>, IMvxViewModelResult<TResult>
    {
    }

    public abstract class MvxViewModel : IMvxViewModel, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public Task? InitializeTask { get; set; }

        public virtual Task Initialize() => Task.CompletedTask;

        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewDestroy(bool viewFinishing = true)
        {
        }

        /// <summary>
        /// The event is raised on the calling thread in this stub; MvvmCross's view model by
        /// default marshals property change notifications to the main thread first.
        /// </summary>
        public void RaisePropertyChanged(string whichProperty)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty));

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            RaisePropertyChanged(propertyName!);
            return true;
        }
    }

    public class MvxNullViewModel : MvxViewModel
    {
    }

    public interface IMvxViewModelLoader
    {
        IMvxViewModel LoadViewModel(Type viewModelType);
    }

    // Creates the view model through IoC and starts its Initialize.
    public class MvxViewModelLoader : IMvxViewModelLoader
    {
        private readonly IMvxIoCProvider? _iocProvider;

        public MvxViewModelLoader(IMvxIoCProvider? iocProvider) => _iocProvider = iocProvider;

        public IMvxViewModel LoadViewModel(Type viewModelType)
        {
            var viewModel = (IMvxViewModel)(_iocProvider ?? Mvx.IoCProvider!).IoCConstruct(viewModelType);
            StartInitialize(viewModel);
            return viewModel;
        }

        public static void StartInitialize(IMvxViewModel viewModel)
        {
            viewModel.InitializeTask = viewModel.Initialize();
            viewModel.InitializeTask.ContinueWith(t => Console.WriteLine(t.Exception), TaskContinuationOptions.OnlyOnFaulted);
        }
    }

    // Keeps view model instances handed from a navigation request to the view created for it.
    public class MvxChildViewModelCache
    {
        private static readonly Dictionary<int, IMvxViewModel> Cached = new();
        private static int _lastKey;

        public int Cache(IMvxViewModel viewModel)
        {
            lock (Cached)
            {
                Cached[++_lastKey] = viewModel;
                return _lastKey;
            }
        }

        public IMvxViewModel? Take(int key)
        {
            lock (Cached)
            {
                return Cached.Remove(key, out var viewModel) ? viewModel : null;
            }
        }
    }

    public interface IMvxApplication
    {
        void Initialize();
        object? Startup(object? hint);
    }

    public abstract class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        public virtual object? Startup(object? hint) => hint;

        protected IEnumerable<Type> CreatableTypes() => GetType().Assembly.CreatableTypes();

        protected void RegisterCustomAppStart<TAppStart>() where TAppStart : class, IMvxAppStart
            => Mvx.IoCProvider!.LazyConstructAndRegisterSingleton<IMvxAppStart, TAppStart>();
    }

    public abstract class MvxApplication<THint> : MvxApplication
    {
    }

    public interface IMvxAppStart
    {
        Task StartAsync(object? hint = null);
        bool IsStarted { get; }
    }

    public abstract class MvxAppStart : IMvxAppStart
    {
        protected MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
        {
            Application = application;
            NavigationService = navigationService;
        }

        protected IMvxApplication Application { get; }

        protected IMvxNavigationService NavigationService { get; }

        public bool IsStarted { get; private set; }

        public async Task StartAsync(object? hint = null)
        {
            IsStarted = true;
            await NavigateToFirstViewModel(Application.Startup(hint));
        }

        protected abstract Task NavigateToFirstViewModel(object? hint = null);
    }

    public class MvxAppStart<TViewModel> : MvxAppStart where TViewModel : IMvxViewModel
    {
        public MvxAppStart(IMvxApplication application, IMvxNavigationService navigationService)
            : base(application, navigationService)
        {
        }

        protected override Task NavigateToFirstViewModel(object? hint = null) => NavigationService.Navigate<TViewModel>();
    }
}

namespace MvvmCross.Views
{
    // Shows and closes the views of view models; the platform part implements it.
    public interface IMvxViewDispatcher : MvvmCross.Base.IMvxMainThreadAsyncDispatcher
    {
        Task<bool> ShowViewModel(IMvxViewModel viewModel);
        Task<bool> Close(IMvxViewModel viewModel);
    }

    public class MvxViewModelViewTypeFinder
    {
        /// <summary>
        /// Both arguments are ignored and the class maps nothing; MvvmCross's finder uses them to
        /// find the view type for each view model.
        /// </summary>
        public MvxViewModelViewTypeFinder(object? viewModelByNameLookup, object? viewModelTypeFinder)
        {
        }
    }

    public class MvxViewModelViewLookupBuilder
    {
    }
}

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task<bool> Close(IMvxViewModel viewModel);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxViewModelLoader _loader;
        private readonly IMvxViewDispatcher _viewDispatcher;

        public MvxNavigationService(IMvxViewModelLoader? viewModelLoader, IMvxViewDispatcher viewDispatcher, IMvxIoCProvider? iocProvider)
        {
            _loader = viewModelLoader ?? new MvxViewModelLoader(iocProvider);
            _viewDispatcher = viewDispatcher;
        }

        public async Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel
        {
            var viewModel = _loader.LoadViewModel(typeof(TViewModel));
            return await _viewDispatcher.ShowViewModel(viewModel);
        }

        public Task<bool> Close(IMvxViewModel viewModel) => _viewDispatcher.Close(viewModel);
    }

    public class MvxStringDictionaryNavigationSerializer
    {
    }
}

namespace MvvmCross.Base
{
    public interface IMvxMainThreadAsyncDispatcher
    {
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
    }
}

namespace MvvmCross.Core
{
    public class MvxSettings
    {
    }
}

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
    }

    public interface IMvxCommand<T> : IMvxCommand
    {
    }

    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object? parameter = null);
    }

    public class MvxCommand : IMvxCommand
    {
        private readonly Action _execute;

        public MvxCommand(Action execute) => _execute = execute;

        /// <summary>
        /// Handlers added here are dropped and CanExecute is always true, in this command and in
        /// the two below; MvvmCross's commands can also take a canExecute delegate and raise this
        /// event through RaiseCanExecuteChanged.
        /// </summary>
        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _execute();
    }

    public class MvxCommand<T> : IMvxCommand<T>
    {
        private readonly Action<T> _execute;

        public MvxCommand(Action<T> execute) => _execute = execute;

        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => parameter is T || parameter == null;

        public void Execute(object? parameter) => _execute((T)parameter!);
    }

    public class MvxAsyncCommand : IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;

        public MvxAsyncCommand(Func<Task> execute) => _execute = execute;

        public event EventHandler? CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object? parameter) => true;

        public void Execute(object? parameter) => _ = ExecuteAsync(parameter);

        public async Task ExecuteAsync(object? parameter = null)
        {
            try
            {
                await _execute();
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
        }
    }

    public class MvxCommandCollectionBuilder
    {
    }
}

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);
        object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture);
    }

    public abstract class MvxValueConverter<TFrom, TTo> : IMvxValueConverter
    {
        protected virtual TTo Convert(TFrom value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();

        protected virtual TFrom ConvertBack(TTo value, Type targetType, object parameter, CultureInfo culture)
            => throw new NotSupportedException();

        /// <summary>
        /// A value that is not a TFrom, or a NotSupportedException from an unoverridden Convert,
        /// propagates out of this call, unlike MvvmCross, whose converter base catches exceptions
        /// in Convert and returns its unset-value marker.
        /// </summary>
        object? IMvxValueConverter.Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
            => Convert((TFrom)value!, targetType, parameter!, culture);

        object? IMvxValueConverter.ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => ConvertBack((TTo)value!, targetType, parameter!, culture);
    }
}

namespace MvvmCross.Plugin.Messenger
{
    public interface IMvxMessenger
    {
    }

    /// <summary>
    /// Empty in this stub: MvvmCross's messenger interface and hub provide Subscribe, Unsubscribe
    /// and Publish for messages, and none of these exist here.
    /// </summary>
    public class MvxMessengerHub : IMvxMessenger
    {
    }
}

namespace MvvmCross.Base
{
    public static class MvxDelegateExtensions
    {
        public static void Raise(this EventHandler? eventHandler, object sender) => eventHandler?.Invoke(sender, EventArgs.Empty);
    }
}
