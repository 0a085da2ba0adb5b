/*
 * Push notification payload; Key names the secure-storage entry that holds its JSON.
 */
namespace Garsaza.Core.Primitives;

public class PushData
{
    public static readonly string Key = "PushData";

    public string Title { get; init; }

    public string Body { get; init; }

    public string Url { get; init; }
}
