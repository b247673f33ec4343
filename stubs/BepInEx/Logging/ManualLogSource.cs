// Stand-in of BepInEx's BepInEx.Logging.ManualLogSource: writes "[Level  :Source] text" lines to the console.
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    readonly string _sourceName;

    public ManualLogSource(string sourceName)
    {
        _sourceName = sourceName;
    }

    public void LogInfo(object data) => Write("Info", data);

    public void LogWarning(object data) => Write("Warning", data);

    void Write(string level, object data) => Console.Out.WriteLine($"[{level,-7}:{_sourceName}] {data}");
}
