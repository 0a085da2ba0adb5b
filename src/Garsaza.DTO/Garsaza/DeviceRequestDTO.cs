using Newtonsoft.Json;

namespace Garsaza.DTO.Garsaza
{
    /// <summary>
    /// Represents the request body for device registration or updates.
    /// </summary>
    public class DeviceRequestDTO
    {
        /// <summary>
        /// Gets or sets the device's old FCM (Firebase Cloud Messaging) token.
        /// </summary>
        public string OldToken { get; set; }

        /// <summary>
        /// Gets or sets the device's new FCM token being registered or updated.
        /// </summary>
        public string NewToken { get; set; }

        /// <summary>
        /// Gets or sets the platform of the device (e.g., "ios", "android").
        /// </summary>
        public string Platform { get; set; }

        /// <summary>
        /// Gets or sets the session cookie of the client
        /// </summary>
        public string Cookie { get; set; }

        /// <summary>
        /// Gets or sets the database of the registered account
        /// </summary>
        public string Database { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the app is running in production mode.
        /// </summary>
        public bool IsProduction { get; set; }
    }
}
