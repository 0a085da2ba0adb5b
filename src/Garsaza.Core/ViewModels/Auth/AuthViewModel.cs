/*
 * Sign-in screen logic. Initialize fills in the last service and login, and the bound fields
 * enable the command once all three are filled. The command normalizes the service URL and fetches
 * that service's databases. It then picks one, by itself or by asking the user, tries to log in,
 * and opens the main screen. Every early exit turns IsLoading back off.
 */
using Garsaza.Core.Extensions;
using Garsaza.Core.Primitives;
using Garsaza.Core.Services.Interfaces;
using Garsaza.Core.Utilities;
using Garsaza.Core.Utilities.Interfaces;
using Garsaza.Core.Utilities.Primitives;
using Garsaza.Core.ViewModels.Main;
using Garsaza.Core.ViewModels.Meta;
using Garsaza.DTO.Auth;
using Garsaza.Net;
using MvvmCross;
using MvvmCross.Commands;
using System.Text.RegularExpressions;

namespace Garsaza.Core.ViewModels.Auth;

public class AuthViewModel : BaseViewModel
{
    private static readonly Regex SchemeRegex
        = new("^(.*):\\/\\/",
              RegexOptions.Compiled);

    private static readonly string[] AllowedScheme
        = new[]
        {
            "http",
            "https"
        };

    private static readonly string PreferredScheme = "https";

    private readonly ISecureValueStorage _secureValueStorage;
    private string? _serviceUrl;
    private string? _login;
    private string? _password;

    public AuthViewModel(ISecureValueStorage secureValueStorage)
    {
        _secureValueStorage = secureValueStorage;
    }

    public string? ServiceUrl
    {
        get => _serviceUrl;
        // CanContinue depends on this field, so its change is raised as well and the bound button
        // can re-enable.
        set
        {
            if (string.Equals(_serviceUrl, value, StringComparison.Ordinal))
            {
                return;
            }

            _serviceUrl = value;
            RaisePropertyChanged(nameof(CanContinue));
            RaisePropertyChanged(nameof(ServiceUrl));
        }
    }

    public string? Login
    {
        get => _login;
        set
        {
            if (string.Equals(_login, value, StringComparison.Ordinal))
            {
                return;
            }

            _login = value;
            RaisePropertyChanged(nameof(CanContinue));
            RaisePropertyChanged(nameof(Login));
        }
    }

    public string? Password
    {
        get => _password;
        set
        {
            if (string.Equals(_password, value, StringComparison.Ordinal))
            {
                return;
            }

            _password = value;
            RaisePropertyChanged(nameof(CanContinue));
            RaisePropertyChanged(nameof(Password));
        }
    }

    public bool CanContinue =>
        !string.IsNullOrEmpty(ServiceUrl)
        && !string.IsNullOrEmpty(Login)
        && !string.IsNullOrEmpty(Password);

    public IMvxAsyncCommand AuthCommand => new MvxAsyncCommand(AuthCommandExecute);

    public override async Task Initialize()
    {
        await base.Initialize();

        // Only the service and login are restored. The password is always entered again.
        ServiceUrl = _secureValueStorage.Get<string>(AppSetting.PreviousService);
        Login = _secureValueStorage.Get<string>(AppSetting.PreviousLogin);
    }

    private async Task AuthCommandExecute()
    {
        var validatedUrl = await ValidateAndProcessServiceUrl(ServiceUrl);
        if (validatedUrl == null)
        {
            return;
        }

        using (new Loading(this))
        {
        }

        var sessionManager = Mvx.IoCProvider!.Resolve<ISessionManager>();
        IsLoading = true;
        var databases = await sessionManager.GetDatabaseListAsync(validatedUrl);
        if (databases == null)
        {
            IsLoading = false;

            this.ShowError("Не удалось подключиться к API Модули.");
            return;
        }

        string? databaseName = null;
        // With exactly one database it is used without asking. Otherwise the user picks one, and
        // cancelling gives a null Title.
        if (databases.Length == 1)
        {
            databaseName = databases[0];
        }
        else
        {
            var chosenDatabase = await this.AskVariant(
                "База данных",
                "Выберите базу данных для авторизации",
                databases);
            databaseName = chosenDatabase?.Title;
        }

        if (databaseName == null)
        {
            IsLoading = false;
            return;
        }

        var authResult = await sessionManager.TryLoginAsync(validatedUrl, databaseName, Login!, Password!);
        // Every failed status maps to the same message. CheckAndProcessApiError returning true
        // ends the flow.
        Func<ApiActionResult, string> statusProcessor = status => "Авторизоваться не удалось. Проверьте правильность логина, пароля и попробуйте снова.";
        if (await this.CheckAndProcessApiError(authResult, statusProcessor))
        {
            IsLoading = false;
            return;
        }

        IsLoading = false;
        // Navigation is started without being awaited, once IsLoading is already off.
        Services.Navigation.Navigate<MainViewModel>().Forget();
    }

    private async Task<string?> ValidateAndProcessServiceUrl(string? serviceUrl)
    {
        var schemeMatch = SchemeRegex.Match(serviceUrl);
        if (!schemeMatch.Success)
        {
            serviceUrl = serviceUrl.Insert(0, $"{PreferredScheme}://");
        }
        else
        {
            var matchedSchemes = schemeMatch.Groups.Values.Select(i => i.Value).Intersect(AllowedScheme);
            if (!matchedSchemes.Any())
            {
                await this.ShowError("Недопустимая схема обращения к API Модули. Проверьте правильность адреса сервиса.");
                return null;
            }
        }

        try
        {
            var uriResult = new Uri(serviceUrl);
            var result = uriResult.ToString();
            if (result.EndsWith("/"))
            {
                result = result.Remove(result.Length - 1);
            }

            return result;
        }
        catch (Exception _)
        {
            await this.ShowError("Некорректный адрес сервиса.");
            return null;
        }
    }
}
