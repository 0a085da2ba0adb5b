/*
 * Base for MvvmCross activities. It sets the layout, lays a full-screen loading overlay over it,
 * and binds that overlay's visibility to the view model's IsLoading property. It also routes the
 * system back action to an overridable method. Subclasses give the layout id, find their views in
 * CreateView and add bindings to the shared Set in ApplyBindings. OnCreate calls these in that
 * order and then applies the whole set once.
 */
using Android.Content;
using Android.OS;
using Android.Runtime;
using Garsaza.Droid.ValueConverters;
using Android.Views;
using Android.Views.InputMethods;
using AndroidX.Activity;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;
using System;
using System.Linq.Expressions;
using AView = Android.Views.View;
using Android.Content.PM;

namespace Garsaza.Droid.Views
{
    public abstract class BaseActivity<TViewModel> : MvxActivity<TViewModel>
        where TViewModel : class, IMvxViewModel
    {
        protected View _loadingOverlay;

        protected BaseActivity()
        {
            // Created in the constructor so the set already exists when OnCreate and the subclass
            // hooks add to it.
            Set = CreateBindingSet();
        }
        protected abstract int ActivityLayoutId { get; }
        protected MvxFluentBindingDescriptionSet<IMvxAndroidView<TViewModel>, TViewModel> Set { get; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(ActivityLayoutId);

            AddOverlay();

            CreateView();

            // The converter receives Visible and Gone as the two visibility values to use for the
            // IsLoading flag.
            var notifyParameters = new BoolToVisibleConverter.Parameter(ViewStates.Visible, ViewStates.Gone);

            Set.Bind(_loadingOverlay)
                .For(v => v.Visibility)
                .To("IsLoading")
                .WithConversion<BoolToVisibleConverter>(notifyParameters);

            ApplyBindings();

            // Runs after ApplyBindings so the subclass bindings are included, and the set is
            // applied only once.
            Set.Apply();

            OnBackPressedDispatcher.AddCallback(this,
                new BackPressedCallback(true) { BackAction = OverridenBackAction });
        }

        protected abstract void ApplyBindings();

        protected virtual void CreateView()
        {
        }

        protected virtual void OverridenBackAction()
        {
            FinishAffinity();
            Finish();
        }

        /// <summary>
        /// Added last to the window's content frame so it draws above the layout. It is inflated
        /// without a parent, hence the explicit match-parent size, and it starts hidden until the
        /// IsLoading binding shows it.
        /// </summary>
        private void AddOverlay()
        {
            var content = (ViewGroup)Window.DecorView.FindViewById(Android.Resource.Id.Content);
            _loadingOverlay = LayoutInflater.Inflate(Resource.Layout.LoadingOverlayView, null);
            var layoutParams = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            content.AddView(_loadingOverlay, layoutParams);
            _loadingOverlay.Visibility = ViewStates.Gone;
        }

        protected void HideKeyboard()
        {
            var focus = CurrentFocus;

            if (focus == null)
                return;

            // Returns early when no view has focus, because the soft input is hidden through the
            // focused view's window token.
            var inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(focus.WindowToken, HideSoftInputFlags.None);
        }

        private class BackPressedCallback : OnBackPressedCallback
        {
            public Action BackAction { get; set; }

            /// <summary>
            /// JNI constructor the runtime uses when it has to wrap an existing Java instance of
            /// this callback.
            /// </summary>
            public BackPressedCallback(IntPtr javaReference, JniHandleOwnership transfer)
                : base(javaReference, transfer)
            {
            }

            public BackPressedCallback(bool enabled)
                : base(enabled)
            {
            }

            public override void HandleOnBackPressed()
            {
                BackAction?.Invoke();
            }
        }
    }
}
