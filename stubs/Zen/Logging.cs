// Replacement for the Zen helper library, written from the mod's calls: log lines to the console under the plugin's name.
using System.Reflection;
using BepInEx;
using BepInEx.Logging;

namespace Zen;

public static class Logging<T>
{
    static ManualLogSource _log;
    static ManualLogSource Log => _log ??= new ManualLogSource(typeof(T).GetCustomAttribute<BepInPlugin>()?.Name ?? typeof(T).Name);

    // Verbose logging: Info and Debug lines are written only while this is on.
    public static bool IsEnabled { get; set; }

    public static void Message(object message) => Log.LogMessage(message);
    public static void Warning(object message) => Log.LogWarning(message);
    public static void Error(object message) => Log.LogError(message);

    public static void Info(object message)
    {
        if (IsEnabled) Log.LogInfo(message);
    }

    public static void Debug(object message)
    {
        if (IsEnabled) Log.LogDebug(message);
    }
}
