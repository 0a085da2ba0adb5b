namespace Garsaza.Net
{
    public enum ApiActionResult
    {
        Successful,
        LocalError,
        ServerError,
        Cancelled
    }
}
