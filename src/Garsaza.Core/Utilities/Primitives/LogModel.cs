/*
 * A log entry serialized to JSON. Only the four members marked JsonProperty are written, because
 * of OptIn.
 */
using Newtonsoft.Json;

namespace Garsaza.Core.Utilities.Primitives;

[JsonObject(MemberSerialization.OptIn)]
public class LogModel
{
    public LogModel(Guid id, string description, bool isCrash = false, DateTimeOffset? date = null)
    {
        Id = id.ToString();
        // Each "\n" becomes a space so the description stays on one line. Other characters,
        // including "\r", are kept.
        Description = description.Replace("\n", " ");
        IsCrash = isCrash;
        Date = (date ?? DateTimeOffset.Now).ToLocalTime();
    }

    [JsonProperty("id")]
    public string Id { get; }

    [JsonProperty("description")]
    public string Description { get; }

    [JsonProperty("isCrash")]
    public bool IsCrash { get; }

    [JsonProperty("date")]
    public DateTimeOffset Date { get; }
}
