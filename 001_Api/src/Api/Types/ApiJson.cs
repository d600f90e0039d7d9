/*
 * Holds one raw Newtonsoft JSON token.
 */
using Newtonsoft.Json.Linq;

namespace Api.Types
{
    public class ApiJson
    {
        public JToken json;
    }
}
