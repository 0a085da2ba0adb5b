using Garsaza.Net.JsonRPC;
using Newtonsoft.Json;

namespace Garsaza.DTO.Auth
{
    /// <summary>
    /// Data transfer object for authentication requests
    /// </summary>
    public class AuthRequestDTO : JRPCRequestBody
    {
        /// <summary>
        /// Initializes the JSON-RPC request body with the provided database
        /// </summary>
        /// <param name="database"></param>
        public AuthRequestDTO(string database) : base(database)
        {
        }

        /// <summary>
        /// The user's login (email address or else username)
        /// </summary>
        [JsonProperty("login")]
        public string Login { get; set; }

        /// <summary>
        /// The user's password<br>
        /// May be omitted ONLY when authenticating through a trusted IP.
        /// </summary>
        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
