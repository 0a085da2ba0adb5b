/*
 * Registers a device with the service at a given address and returns the HTTP status.
 */
using System.Net;
using Garsaza.DTO.Garsaza;

namespace Garsaza.Api.Interfaces;

public interface IGarsazaApi
{
    Task<HttpStatusCode> RegisterDevice(string serviceUrl, DeviceRequestDTO deviceRequestDto, CancellationToken? cancellationToken = null);
}
