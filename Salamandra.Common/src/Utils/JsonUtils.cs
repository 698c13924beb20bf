using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Salamandra.Common.Utils
{
    public static class JsonUtils
    {
        /// <summary>
        /// Settings shared by every settings and data file: indented, enums by name,
        /// collections replaced (not appended to) when a file is read into defaults.
        /// </summary>
        public static JsonSerializerSettings SerializerSettings { get; } = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new StringEnumConverter() }
        };
    }
}
