/*
 * Base for request bodies, each carrying a database name that is fixed at construction and
 * serialized as "db".
 */
namespace Garsaza.Net.JsonRPC
{
    using Newtonsoft.Json;
    
    public abstract class JRPCRequestBody
    {
        protected JRPCRequestBody(string database)
        {
            Database = database;
        }

        [JsonProperty("db")]
        public string Database { get; }
    }
}
