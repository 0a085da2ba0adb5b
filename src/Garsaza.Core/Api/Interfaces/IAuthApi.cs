/*
 * Lists the databases at a service address and logs into one, each reply coming as a JSON-RPC
 * response.
 */
using Garsaza.DTO.Auth;
using Garsaza.Net.JsonRPC;

namespace Garsaza.Api.Interfaces;

public interface IAuthApi
{
    Task<JRPCArrayResponse<string>> GetDatabaseListAsync(string serviceUrl);

    Task<JRPCResponse<AuthResponseDTO>> LoginAsync(string serviceUrl, string database, string login, string password);
}
