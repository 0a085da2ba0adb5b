/*
 * Names the outcomes an API call can report as its status.
 */
namespace Garsaza.Net
{
    public enum ApiActionResult
    {
        Success,
        HttpError,
        NetworkError,
        NetworkRequestFailed,
        RequestCancelled,
        UnknownFailure
    }
}
