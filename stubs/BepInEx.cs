// A plain stand-in for the BepInEx mod loader: the plug-in attribute, the plug-in base class and its
// config file.
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;

        public string GUID { get; }
    }

    public static class Paths
    {
        // The loader's config folder under the folder the game runs in; a test may point it elsewhere.
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        public Configuration.ConfigFile Config { get; }

        protected BaseUnityPlugin() => Config = new(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigEntry<T>
    {
        public T Value { get; init; }
    }

    public sealed class ConfigFile(string path)
    {
        // Returns the value that the file holds for the key, or else writes the default there under its
        // section with the description, so that a user finds the entry to edit.
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var lines = File.Exists(path) ? File.ReadAllLines(path).ToList() : new List<string>();
            string current = null;
            foreach (var line in lines)
            {
                if (line.StartsWith('['))
                    current = line.Trim('[', ']', ' ');
                else if (current == section && line.Split('=', 2) is [var name, var value] && name.Trim() == key)
                    return new() { Value = (T)Convert.ChangeType(value.Trim(), typeof(T)) };
            }

            var header = lines.FindIndex(line => line.StartsWith('[') && line.Trim('[', ']', ' ') == section);
            if (header < 0)
            {
                lines.Add($"[{section}]");
                header = lines.Count - 1;
            }
            lines.InsertRange(header + 1, ["", "## " + description, $"{key} = {defaultValue}"]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return new() { Value = defaultValue };
        }
    }
}
