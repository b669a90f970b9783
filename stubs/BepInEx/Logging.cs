// Stand-in for BepInEx.Logging: log sources that write to the console, as BepInEx's console does.
using System;

namespace BepInEx.Logging
{
    /// <summary>
    /// Plain sequential values, unlike BepInEx's flags enum, which also has None, Fatal and All.
    /// </summary>
    public enum LogLevel
    {
        Error,
        Warning,
        Message,
        Info,
        Debug
    }

    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void Log(LogLevel level, object data)
        {
            Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
