// Stand-in for BepInEx's log source (BepInEx.Logging), written for this project's build and tests.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    public ManualLogSource(string sourceName) => SourceName = sourceName;

    public string SourceName { get; }

    public void LogInfo(object data) => Log("Info", data);
    public void LogWarning(object data) => Log("Warning", data);
    public void LogError(object data) => Log("Error", data);

    void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
}
