// Stands in for Microsoft.Maui.Essentials on non-Android builds (its net10.0 assembly throws
// NotImplementedInReferenceAssemblyException off-device): the app data folder, preferences and
// file handles.
using System.Text.Json;

namespace Microsoft.Maui.Storage;

public static class FileSystem
{
    /// <summary>
    /// The folder named by the environment variable BRILANOR_APPDATA, else BrilaNor under the
    /// user's local application data. Read at each call and created if missing.
    /// </summary>
    public static string AppDataDirectory
    {
        get
        {
            var dir = Environment.GetEnvironmentVariable("BRILANOR_APPDATA");
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrilaNor");
            }

            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}

/// <summary>
/// Device-wide key/value settings kept in preferences.json in AppDataDirectory, read and written
/// at each call, so they survive restarts as Android's shared preferences do. Setting a null
/// string removes the key.
/// </summary>
public static class Preferences
{
    static readonly object gate = new();

    static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

    static Dictionary<string, string> Load() =>
        File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

    public static bool ContainsKey(string key)
    {
        lock (gate)
        {
            return Load().ContainsKey(key);
        }
    }

    public static void Remove(string key) => Set(key, null);

    public static string Get(string key, string defaultValue)
    {
        lock (gate)
        {
            return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }
    }

    public static bool Get(string key, bool defaultValue)
    {
        var value = Get(key, null);
        return value == null ? defaultValue : bool.Parse(value);
    }

    public static void Set(string key, string value)
    {
        lock (gate)
        {
            var values = Load();
            if (value == null)
            {
                values.Remove(key);
            }
            else
            {
                values[key] = value;
            }

            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
    }

    public static void Set(string key, bool value) => Set(key, value.ToString());
}

public class FileBase
{
    public FileBase(string fullPath) => FullPath = fullPath;

    public FileBase(string fullPath, string contentType) : this(fullPath) => ContentType = contentType;

    public string FullPath { get; }

    public string ContentType { get; set; }

    public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
}

public class FileResult : FileBase
{
    public FileResult(string fullPath, string contentType) : base(fullPath, contentType) { }
}
