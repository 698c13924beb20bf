/*
 * Reads and writes BlacklistInfo as JSON with the system default encoding, and returns an empty
 * BlacklistInfo when the file deserializes to null. It uses Newtonsoft's default settings rather
 * than JsonUtils.SerializerSettings, so the format can differ from the BaseJsonLoader-based files.
 */
using System.IO;
using System.Text;
using Salamandra.Engine.Domain;
using Salamandra.Engine.Exceptions;
using Newtonsoft.Json;

namespace Salamandra.Engine.Services.Loaders.Playlists
{
    public class BlacklistInfoLoader
    {
        public const string DefaultFilename = "blacklist_info.json";

        public BlacklistInfo Load(string filename)
        {
            var info = JsonConvert.DeserializeObject<BlacklistInfo>(File.ReadAllText(filename, Encoding.Default));
            if (info == null)
            {
                return new BlacklistInfo();
            }
            return info;
        }

        public void Save(string filename, BlacklistInfo info)
        {
            var json = JsonConvert.SerializeObject(info);
            File.WriteAllText(filename, json, Encoding.Default);
        }
    }
}
