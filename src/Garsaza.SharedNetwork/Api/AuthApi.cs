/*
 * Wraps two JRPC calls against a service base URL: listing databases and authenticating. Each
 * builds its endpoint by appending a fixed path to serviceUrl and hands off to JRPCHelper, which
 * reports failures through the returned response's Status instead of throwing.
 */
using System;
using System.Threading.Tasks;
using Garsaza.Api.Interfaces;
using Garsaza.Core.Services.Interfaces;
using Garsaza.DTO.Auth;
using Garsaza.Net.JsonRPC;
using Garsaza.SharedNetwork.Utilities;


namespace Garsaza.SharedNetwork.Api;

public class AuthApi : IAuthApi
{
    readonly ISessionManager _sessionManager;

    public AuthApi(ISessionManager sessionManager)
    {
        _sessionManager = sessionManager;
    }
    
    public async Task<JRPCArrayResponse<string>> GetDatabaseListAsync(string serviceUrl)
    {
        // The URL-only RequestArray overload posts an empty JSON object as the body.
        return await JRPCHelper.RequestArray<string>(serviceUrl + "/web/database/list");
    }

    public async Task<JRPCResponse<AuthResponseDTO>> LoginAsync(string serviceUrl, string database, string login, string password)
    {
        var url = serviceUrl + "/web/session/authenticate";
        var body = new AuthRequestDTO(database) { Login = login, Password = password };

        return await JRPCHelper.RequestObject<AuthRequestDTO, AuthResponseDTO>(url, body);
    }
}
