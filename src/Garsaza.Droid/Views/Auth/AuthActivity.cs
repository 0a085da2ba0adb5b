/*
 * Login screen. CreateView finds the server URL, login and password fields and the login button in
 * activity_auth, and ApplyBindings ties them to AuthViewModel: the button runs AuthCommand and is
 * enabled only while CanContinue is true. The bindings use the fields CreateView assigns, so
 * CreateView must run first.
 */
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Garsaza.Core.Models.AlertDialog;
using Garsaza.Core.Utilities.Interfaces;
using Garsaza.Core.ViewModels.Auth;
using Garsaza.Droid.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding;

namespace Garsaza.Droid.Views.Auth;

[Activity(
    Theme = "@style/AppTheme",
    WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize)]
public class AuthActivity : BaseActivity<AuthViewModel>
{
    private View? _overlay;
    private EditText? _serviceUrlTextEdit;
    private EditText? _loginTextEdit;
    private EditText? _passwordTextEdit;
    private Button? _loginButton;

    protected override int ActivityLayoutId => Resource.Layout.activity_auth;

    protected override void CreateView()
    {
        base.CreateView();
        _serviceUrlTextEdit = FindViewById<EditText>(Resource.Id.auth_server_edit);
        _loginTextEdit = FindViewById<EditText>(Resource.Id.auth_login_edit);
        _passwordTextEdit = FindViewById<EditText>(Resource.Id.auth_password_edit);
        _loginButton = FindViewById<Button>(Resource.Id.auth_auth_button);

        // Selecting all text on focus lets typing replace a prefilled value.
        _serviceUrlTextEdit!.SetSelectAllOnFocus(true);
        _loginTextEdit!.SetSelectAllOnFocus(true);
        _passwordTextEdit!.SetSelectAllOnFocus(true);

        _serviceUrlTextEdit!.FocusChange += SwitchTextEditBackground;
        _loginTextEdit!.FocusChange += SwitchTextEditBackground;
        _passwordTextEdit!.FocusChange += SwitchTextEditBackground;
        // Hides the keyboard on each tap, alongside the bound AuthCommand.
        _loginButton!.Click += (_, _) => HideKeyboard();
    }

    protected override void ApplyBindings()
    {
        Set.Bind(_serviceUrlTextEdit).To(vm => vm.ServiceUrl);
        Set.Bind(_loginTextEdit).To(vm => vm.Login);
        Set.Bind(_passwordTextEdit).To(vm => vm.Password);
        Set.Bind(_loginButton).To(vm => vm.AuthCommand);
        // OneWay: the view model drives Enabled, and the button never writes back.
        Set.Bind(_loginButton).For(v => v.Enabled).To(vm => vm.CanContinue).OneWay();
    }

    private void SwitchTextEditBackground(object? sender, View.FocusChangeEventArgs args)
    {
        if (sender is not EditText editText)
            return;

        // A focused field gets the border drawable; an unfocused one gets the default.
        var background = args.HasFocus
            ? Resource.Drawable.textbox_border
            : Resource.Drawable.textbox_default;

        editText.SetBackgroundResource(background);
    }
}
