// Stand-in for Xamarin.Essentials: secure storage kept in a file beside the program, so a restarted program finds its
// values (plain JSON, not encrypted); permissions of a stand-in phone that grants one once it is asked for; an Android device.
using System.Text.Json;

namespace Xamarin.Essentials;

public static class SecureStorage
{
    static readonly string file = Path.Combine(AppContext.BaseDirectory, "securestorage.json");

    static T Use<T>(Func<Dictionary<string, string>, T> action)
    {
        lock (file)
        {
            var values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new();
            var result = action(values);
            File.WriteAllText(file, JsonSerializer.Serialize(values));
            return result;
        }
    }

    public static Task<string> GetAsync(string key) => Task.FromResult(Use(v => v.GetValueOrDefault(key)));
    public static Task SetAsync(string key, string value) => Task.FromResult(Use(v => v[key] = value));
    public static bool Remove(string key) => Use(v => v.Remove(key));
    public static void RemoveAll() => Use(v => { v.Clear(); return 0; });
}

public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

public static class Permissions
{
    static readonly HashSet<Type> granted = new();

    public class StorageRead { }

    public static Task<PermissionStatus> CheckStatusAsync<T>() => Task.FromResult(granted.Contains(typeof(T)) ? PermissionStatus.Granted : PermissionStatus.Unknown);
    public static bool ShouldShowRationale<T>() => false;

    public static Task<PermissionStatus> RequestAsync<T>()
    {
        granted.Add(typeof(T));
        return Task.FromResult(PermissionStatus.Granted);
    }
}

// the stand-in phone has no UI thread of its own: every thread counts as its main thread
public static class MainThread
{
    /// <summary>
    /// The action runs at once on the calling thread; Xamarin.Essentials queues it when called off
    /// the main thread.
    /// </summary>
    public static void BeginInvokeOnMainThread(Action action) => action();
}

public enum DevicePlatform { Unknown, Android, iOS }

public static class DeviceInfo
{
    public static DevicePlatform Platform => DevicePlatform.Android;
}
