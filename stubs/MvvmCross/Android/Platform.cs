// Stand-in for MvvmCross's Android platform (not served by the package registry), kept apart from the core
// part so that Core never sees Android: setup, the application, the splash screen, activities bound to
// their view models, the presenter that starts and finishes activities, and fragments.
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity? Activity { get; }
    }
}

namespace MvvmCross.Platforms.Android.Core
{
    using MvvmCross.Platforms.Android.Views;

    public abstract class MvxAndroidSetup
    {
        protected abstract ILoggerProvider CreateLogProvider();

        protected abstract ILoggerFactory CreateLogFactory();

        protected abstract IMvxApplication CreateApp();

        protected virtual void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
        }

        protected virtual void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
        }

        // Registers the platform services, then InitializeFirstChance, the App, InitializeLastChance.
        public void Initialize()
        {
            var iocProvider = MvxIoCProvider.Initialize();
            iocProvider.RegisterSingleton(CreateLogProvider());
            iocProvider.RegisterSingleton(CreateLogFactory());
            var presenter = new MvxAndroidViewPresenter(GetType().Assembly);
            iocProvider.RegisterSingleton<IMvxViewDispatcher>(presenter);
            iocProvider.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(presenter);
            iocProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(presenter);
            var loader = new MvxViewModelLoader(iocProvider);
            iocProvider.RegisterSingleton<IMvxViewModelLoader>(loader);
            iocProvider.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(loader, presenter, iocProvider));

            InitializeFirstChance(iocProvider);
            var app = CreateApp();
            iocProvider.RegisterSingleton(app);
            app.Initialize();
            InitializeLastChance(iocProvider);
        }
    }

    public abstract class MvxAndroidSetup<TApplication> : MvxAndroidSetup
        where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp() => new TApplication();
    }
}

namespace MvvmCross.Platforms.Android.Views
{
    public abstract class MvxAndroidApplication : Application
    {
        private bool _initialized;

        protected MvxAndroidApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        protected abstract MvxAndroidSetup CreateSetup();

        // Runs the setup once for the application's life.
        public static void EnsureSetupInitialized()
        {
            if (Application.Context is MvxAndroidApplication { _initialized: false } application)
            {
                application._initialized = true;
                application.CreateSetup().Initialize();
            }
        }
    }

    public abstract class MvxAndroidApplication<TMvxAndroidSetup, TApplication> : MvxAndroidApplication
        where TMvxAndroidSetup : MvxAndroidSetup, new()
        where TApplication : class, IMvxApplication, new()
    {
        protected MvxAndroidApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        protected override MvxAndroidSetup CreateSetup() => new TMvxAndroidSetup();
    }

    public interface IMvxAndroidView<TViewModel>
    {
        TViewModel ViewModel { get; set; }
    }

    public abstract class MvxActivity : AndroidX.Activity.ComponentActivity
    {
        internal static readonly List<MvxActivity> Live = new();

        internal virtual IMvxViewModel? BoundViewModel => null;

        protected override void OnCreate(Bundle? bundle)
        {
            MvxAndroidApplication.EnsureSetupInitialized();
            base.OnCreate(bundle);
            Live.Add(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Live.Remove(this);
            Live.Add(this);
        }

        protected override void OnDestroy()
        {
            Live.Remove(this);
            base.OnDestroy();
        }
    }

    public abstract class MvxActivity<TViewModel> : MvxActivity, IMvxAndroidView<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
        internal const string ViewModelKey = "MvxViewModelKey";

        public TViewModel ViewModel { get; set; } = null!;

        internal override IMvxViewModel? BoundViewModel => ViewModel;

        public MvxFluentBindingDescriptionSet<IMvxAndroidView<TViewModel>, TViewModel> CreateBindingSet() => new(() => ViewModel);

        // Takes the view model it was started for; started directly, creates one through IoC.
        protected override void OnCreate(Bundle? bundle)
        {
            base.OnCreate(bundle);
            if (int.TryParse(Intent?.Extras?.GetString(ViewModelKey), out var key))
                ViewModel = (TViewModel)new MvxChildViewModelCache().Take(key)!;
            if (ViewModel != null)
                return;

            ViewModel = (TViewModel)Mvx.IoCProvider!.IoCConstruct(typeof(TViewModel));
            MvxViewModelLoader.StartInitialize(ViewModel);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Only ViewAppeared and ViewDestroy reach the view model in this stub; MvvmCross's own
            // activity also raises ViewCreated, ViewAppearing, ViewDisappearing and
            // ViewDisappeared from the other lifecycle steps.
            ViewModel?.ViewAppeared();
        }

        protected override void OnDestroy()
        {
            ViewModel?.ViewDestroy(IsFinishing);
            base.OnDestroy();
        }
    }

    public abstract class MvxSplashScreenActivity : MvxActivity
    {
        private bool _started;

        protected virtual object? GetAppStartHint(object? hint = null) => hint;

        protected override void OnResume()
        {
            base.OnResume();
            if (_started)
                return;

            _started = true;
            var appStart = Mvx.IoCProvider!.Resolve<IMvxAppStart>();
            if (!appStart.IsStarted)
                _ = appStart.StartAsync(GetAppStartHint());
        }
    }

    // Starts the activity for a view model and finishes it on Close; runs work on the main thread.
    internal class MvxAndroidViewPresenter : IMvxViewDispatcher, IMvxAndroidCurrentTopActivity
    {
        private readonly System.Reflection.Assembly _viewAssembly;

        public MvxAndroidViewPresenter(System.Reflection.Assembly viewAssembly) => _viewAssembly = viewAssembly;

        public Activity? Activity => MvxActivity.Live.LastOrDefault(a => !a.IsFinishing);

        public Task<bool> ShowViewModel(IMvxViewModel viewModel)
        {
            var viewType = _viewAssembly.GetTypes().FirstOrDefault(t => !t.IsAbstract
                && typeof(MvxActivity<>).MakeGenericType(viewModel.GetType()).IsAssignableFrom(t));
            if (viewType == null)
                return Task.FromResult(false);

            var intent = new Intent(Application.Context, viewType).AddFlags(ActivityFlags.NewTask);
            intent.PutExtra(MvxActivity<MvxNullViewModel>.ViewModelKey, new MvxChildViewModelCache().Cache(viewModel).ToString());
            (Activity ?? Application.Context).StartActivity(intent);
            return Task.FromResult(true);
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            var activity = MvxActivity.Live.LastOrDefault(a => a.BoundViewModel == viewModel);
            activity?.Finish();
            return Task.FromResult(activity != null);
        }

        public Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true)
        {
            if (Looper.MyLooper() == Looper.MainLooper)
            {
                action();
                return Task.CompletedTask;
            }

            var done = new TaskCompletionSource();
            new Handler(Looper.MainLooper).Post(() =>
            {
                try
                {
                    action();
                    done.SetResult();
                }
                catch (Exception exception) when (maskExceptions)
                {
                    Console.WriteLine(exception);
                    done.SetResult();
                }
            });
            return done.Task;
        }
    }
}

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    public abstract class MvxFragment<TViewModel> : Java.Lang.Object
        where TViewModel : class, IMvxViewModel
    {
        public TViewModel ViewModel { get; set; } = null!;

        public virtual View? OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
    }
}

namespace MvvmCross.Platforms.Android.Binding.BindingContext
{
    public static class MvxBindingFragmentExtensions
    {
        /// <summary>
        /// Inflates the layout plainly from the application context without creating any bindings,
        /// unlike MvvmCross, whose BindingInflate binds the layout's attributes to the fragment's
        /// view model.
        /// </summary>
        public static View BindingInflate<TViewModel>(this MvvmCross.Platforms.Android.Views.Fragments.MvxFragment<TViewModel> fragment,
            int resourceId, ViewGroup viewGroup, bool attachToRoot)
            where TViewModel : class, IMvxViewModel
            => LayoutInflater.From(Application.Context).Inflate(resourceId, viewGroup, attachToRoot);
    }
}
