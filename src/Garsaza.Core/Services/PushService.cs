/*
 * Registers this device's push token with the backend for the current session and remembers the
 * last token the server accepted. Its dependencies are resolved from the container only when
 * RegisterDevice first runs. The saved token goes out as OldToken alongside the new one, and the
 * new token is written to secure storage only after an OK response.
 */
using Garsaza.Api.Interfaces;
using Garsaza.Core.Utilities.Interfaces;
using Garsaza.Core.Utilities.Primitives;
using MvvmCross.Base;
using Garsaza.Core.Extensions;
using Garsaza.Core.Interfaces;
using Garsaza.Core.Primitives;
using Garsaza.Core.Services.Interfaces;
using Garsaza.DTO.Garsaza;

namespace Garsaza.Core.Services;

public class PushService : IPushService
{
    private readonly Lazy<IGarsazaApi> _garsazaApi = new LazyResolve<IGarsazaApi>();
    private readonly Lazy<ISessionManager> _sessionManager = new LazyResolve<ISessionManager>();
    private readonly Lazy<IDeviceInfo> _deviceInfo = new LazyResolve<IDeviceInfo>();
    private readonly Lazy<ISecureValueStorage> _secureStorage = new LazyResolve<ISecureValueStorage>();
    private readonly Lazy<IMvxMainThreadAsyncDispatcher> _mainThreadDispatcher = new LazyResolve<IMvxMainThreadAsyncDispatcher>();

    public void RegisterDevice(string token)
    {
        var deviceToken = _secureStorage.Value
            .Get<string?>(AppSetting.CurrentDeviceToken);
        
        var currentUserInfo = _sessionManager.Value.Current;
        // With no signed-in session there is no service or cookie to send, so nothing is
        // registered.
        if (currentUserInfo is null)
        {
            return;
        }

        // When the stored token matches the new one, OldToken is sent as null rather than as a
        // duplicate of NewToken.
        if (deviceToken == token)
        {
            deviceToken = null;
        }
        
        var deviceRequestObject = new DeviceRequestDTO
        {
            OldToken = deviceToken,
            NewToken = token,
            Platform = $"{_deviceInfo.Value.DevicePlatform}",
            Cookie = currentUserInfo.Cookies.ToKeyValueString(),
            Database = currentUserInfo.Database,
            IsProduction = true
        };

        _garsazaApi.Value.RegisterDevice(currentUserInfo.Service, deviceRequestObject)
            .ContinueWith(task =>
            {
                // The token is stored only on HTTP 200, so a failed call leaves the previous token
                // to be sent again next time.
                if (task.Result == System.Net.HttpStatusCode.OK)
                {
                    _secureStorage.Value.Add(AppSetting.CurrentDeviceToken, token);
                }
            }).Forget();
    }
}
