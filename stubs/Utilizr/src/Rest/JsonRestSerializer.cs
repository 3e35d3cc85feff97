// Stand-in for Utilizr.Rest.JsonRestSerializer (the maker's REST library): request bodies and replies as JSON (Newtonsoft).
using Newtonsoft.Json;

namespace Utilizr.Rest
{
    public class JsonRestSerializer
    {
        public string Serialize(object value) => JsonConvert.SerializeObject(value);

        public T Deserialize<T>(string text) => JsonConvert.DeserializeObject<T>(text);
    }
}
