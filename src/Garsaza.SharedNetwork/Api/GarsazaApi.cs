/*
 * Registers a device by posting the DTO as JSON to a fixed path under the service URL and returns
 * only the HTTP status code.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Garsaza.Api.Interfaces;
using Garsaza.DTO.Garsaza;

namespace Garsaza.SharedNetwork.Api;

public class GarsazaApi : IGarsazaApi
{
    public async Task<HttpStatusCode> RegisterDevice(
        string serviceUrl,
        DeviceRequestDTO deviceRequestDto,
        CancellationToken? cancellationToken = null)
    {
        // The response is disposed without reading its body; transport errors and cancellation
        // propagate as exceptions here, unlike the JRPCHelper calls.
        using var response = await Utilities.HttpClientHelper.PostAsync(
            serviceUrl + $"/garsaza/mobile/register_device",
            deviceRequestDto,
            cancellationToken);

        return response.StatusCode;
    }
}
