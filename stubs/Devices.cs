// Stand-in for the phone's hardware: one JSON file, named by the environment variable CARSNAP_DEVICE_FILE,
// holds its state (GPS position, compass heading, paired Bluetooth devices, camera photo, firmware
// version, alert answer, picked time and the places the reverse geocoder knows). It is read anew on every call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Devices
{
    public static class DeviceFile
    {
        public const string Setting = "CARSNAP_DEVICE_FILE";

        public static string Path => Environment.GetEnvironmentVariable(Setting);

        static JsonElement? Get(string key)
        {
            var path = Path;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
                return doc.RootElement.TryGetProperty(key, out var value) && value.ValueKind != JsonValueKind.Null ? value.Clone() : (JsonElement?)null;
        }

        public static string Text(string key) => Get(key)?.ToString();

        public static double? Number(string key) => Get(key)?.GetDouble();

        public static bool? Flag(string key) => Get(key)?.GetBoolean();

        /// <summary>A path in the file, taken relative to the file's folder.</summary>
        public static string FilePath(string key)
        {
            var value = Text(key);
            return value == null ? null : System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)), value);
        }

        public static IEnumerable<Dictionary<string, JsonElement>> List(string key) =>
            Get(key)?.EnumerateArray().Select(e => e.EnumerateObject().ToDictionary(p => p.Name, p => p.Value)).ToList()
            ?? new List<Dictionary<string, JsonElement>>();
    }
}
