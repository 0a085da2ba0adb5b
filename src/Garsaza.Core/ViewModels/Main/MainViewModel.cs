/*
 * The main web screen. Initialize leaves for the startup screen when there is no session, and
 * otherwise builds the web config from the session's service URL and cookies. The platform view
 * reports back the current URL, cookies and HTTP status. Reaching the login page or a 401/403 logs
 * the event, logs out, and goes to the sign-in screen, and cookie changes are pushed into the
 * session manager.
 */
using Garsaza.Core.Extensions;
using Garsaza.Core.Models.AlertDialog;
using Garsaza.Core.Models.Web;
using Garsaza.Core.Services.Interfaces;
using Garsaza.Core.Utilities.Interfaces;
using Garsaza.Core.Utilities.Primitives;
using Garsaza.Core.ViewModels.Auth;
using Garsaza.Core.ViewModels.Interfaces;
using Garsaza.Core.ViewModels.Meta;
using Garsaza.Core.ViewModels.Startup;
using MvvmCross.Commands;
using System.Net;

namespace Garsaza.Core.ViewModels.Main;

public class MainViewModel : BaseViewModel
{
    private readonly IAlertDialogProcessor _alertDialogProcessor;
    private readonly ISessionManager _sessionManager;
    private readonly ILoggingProcessor _loggingProcessor;
    private string? _currentUrl;
    private string? _currentCookies;
    private string _serviceUrl;
    
    private WebConfig _webConfig;

    public MainViewModel(IAlertDialogProcessor alertDialogProcessor, 
                         ISessionManager sessionManager, 
                         ILoggingProcessor loggingProcessor)
    {
        _alertDialogProcessor = alertDialogProcessor;
        _sessionManager = sessionManager;
        _loggingProcessor = loggingProcessor;
    }

    public string ServiceUrl
    {
        get => _serviceUrl;
        set
        {
            if (string.Equals(_serviceUrl, value, StringComparison.Ordinal))
            {
                return;
            }

            _serviceUrl = value;
            RaisePropertyChanged(nameof(ServiceUrl));
        }
    }

    public IMvxCommand CheckUrlCommand => new MvxCommand(CheckUrlExecute);

    public IMvxCommand<int> ProcessHttpStatusCodeCommand => new MvxCommand<int>(ProcessHttpStatusCodeExecute);

    public WebConfig? WebConfig
    {
        get => _webConfig;
        set
        {
            if (Equals(_webConfig, value))
            {
                return;
            }
            
            // A changed config turns loading on. Later bindings are expected to turn it off once
            // the page has loaded.
            if (SetProperty(ref _webConfig, value))
            {
                SwitchLoadingState(true);
            }
        }
    }

    public string? CurrentUrl
    {
        get => _currentUrl;
        set
        {
            if (string.Equals(_currentUrl, value, StringComparison.Ordinal))
            {
                return;
            }

            // The login-page check runs only when the value really changed, so the same URL
            // reported again does not trigger a second logout.
            if (SetProperty(ref _currentUrl, value))
            {
                OnCurrentUrlChanged(value);
            }

            // The command object is raised again so bindings refresh it after any change.
            RaisePropertyChanged(nameof(CheckUrlCommand));
        }
    }

    public string? CurrentCookies
    {
        get => _currentCookies;
        set
        {
            if (string.Equals(_currentCookies, value, StringComparison.Ordinal))
            {
                return;
            }

            if (SetProperty(ref _currentCookies, value))
            {
                OnCurrentCookiesChanged(value);
            }

            RaisePropertyChanged(nameof(CheckUrlCommand));
        }
    }

    #region Base Logic
    
    public override async Task Initialize()
    {
        // Without a session this screen closes itself and hands control back to the startup flow.
        if (_sessionManager.Current == null)
        {
            await Services.Navigation.Close(this);
            await Services.Navigation.Navigate<StartupViewModel>();
            return;
        }
        
        ServiceUrl = _sessionManager.Current.Service;
        WebConfig = new WebConfig
        {
            Url = _sessionManager.Current.Service + "/web",
            Cookies = _sessionManager.Current.Cookies
        };
    }
    
    #endregion
    
    private void OnCurrentCookiesChanged(string? newCookies)
    {
        var parsedCookies = new CookieCollection();
        // The raw cookie string is parsed into a CookieCollection so the session keeps the web
        // view's current cookies.
        parsedCookies.ReadFromString(newCookies);
        _sessionManager.UpdateCookie(parsedCookies);
    }
    
    #region HTTP Errors
    
    private void OnCurrentUrlChanged(string? newUrl)
    {
        if (!IsLoginUrl(newUrl))
        {
            return;
        }

        _loggingProcessor.Log(new LogModel(Guid.NewGuid(), $"Logout: redirected to {newUrl}"));
        LogoutAndNavigateToAuth().Forget();
    }

    private static bool IsLoginUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return false;
        }

        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            return false;
        }

        return uri.AbsolutePath.TrimEnd('/').EndsWith("/web/login", StringComparison.OrdinalIgnoreCase);
    }

    private void ProcessHttpStatusCodeExecute(int statusCode)
    {
        // Only 401 and 403 force a logout. Other codes are ignored.
        if (statusCode is ((int)HttpStatusCode.Unauthorized) or ((int)HttpStatusCode.Forbidden))
        {
            _loggingProcessor.Log(new LogModel(Guid.NewGuid(), $"Logout: http {statusCode}"));
            LogoutAndNavigateToAuth().Forget();
        }
    }

    private async Task LogoutAndNavigateToAuth()
    {
        // Does nothing when no session is current.
        if (_sessionManager.Current == null)
        {
            return;
        }

        try
        {
            await _sessionManager.Logout();
            await Services.Navigation.Close(this);
            await Services.Navigation.Navigate<AuthViewModel>();
        }
        catch (Exception ex)
        {
            // A failure is logged as a crash rather than thrown, because the callers do not await
            // this task.
            _loggingProcessor.Log(new LogModel(Guid.NewGuid(), $"Logout failed: {ex}", isCrash: true));
        }
    }
    
    #endregion
    
    /// <summary>
    /// Shows the current URL as the title and the cookie string as the message.
    /// </summary>
    private void CheckUrlExecute()
    {
        var message = new AlertDialogMessage
        {
            Title = CurrentUrl!,
            Message = CurrentCookies!,
        };
        _alertDialogProcessor.Show(message);
    }
}
