using Newtonsoft.Json;
using Salamandra.Common.Utils;

namespace Salamandra.Common.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Copies an object through a JSON round trip: the copy shares no reference with the source.
        /// </summary>
        public static T DeepCopy<T>(this T source)
        {
            var json = JsonConvert.SerializeObject(source, JsonUtils.SerializerSettings);
            return JsonConvert.DeserializeObject<T>(json, JsonUtils.SerializerSettings)!;
        }
    }
}
