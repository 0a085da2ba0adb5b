using Newtonsoft.Json;

namespace Garsaza.DTO.Auth
{
    /// <summary>
    /// Data structure representing the authentication response from the server.<br>
    /// The response from the server will return either a 400 error, or this object containing return codes and user info
    /// </summary>
    public class AuthResponseDTO
    {
        /// <summary>
        /// The user's uid<br>
        /// If the login failed, generally it's 0 (though there are a few config-level edge cases where it's `false`)
        /// </summary>
        [JsonProperty("uid")]
        public uint Id { get; set; }

        /// <summary>
        /// User's display name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
