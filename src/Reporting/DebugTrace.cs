using System;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using Photon.Pun;
using UnityEngine;

namespace PeakSentinel.Reporting;
using Photon.Realtime;

/// <summary>
/// A detailed trace written to a file of its own: RPCs with their sender, view, owner and arguments,
/// instantiations, sampled numbers from the checks and every finding.
///
/// One line per event, written only while the trace is enabled.
/// </summary>
public sealed class DebugTrace : IDisposable
{
    private const string TimeFormat = "HH:mm:ss.fff";
    private const string ThroughHostNote = " (may be not the host: on a client, items spawned through the host carry the host's name)";
    private const string Separator = ", ";
    private const string Null = "null";
    private const string PreviousSuffix = "-prev";

    /// <summary>
    /// An older trace under this size holds nothing worth keeping,
    /// so it is overwritten instead of being copied aside.
    /// </summary>
    private const long MinimumKeptBytes = 1024;

    private readonly ConfigEntry<bool> _enabled;
    private readonly ConfigEntry<bool> _allRpcs;
    private readonly StreamWriter _writer;

    public DebugTrace(string path, ConfigEntry<bool> enabled, ConfigEntry<bool> allRpcs)
    {
        _enabled = enabled;
        _allRpcs = allRpcs;
        KeepPrevious(path);
        // KeepPrevious must run first, because opening with append set to false empties the file.
        // AutoFlush puts every line on disk as it is written, so the lines before a crash are
        // kept.
        _writer = new StreamWriter(path, false, Encoding.UTF8) { AutoFlush = true };
        Path = path;
        Write($"trace started, game time {Time.unscaledTime:F1}");
    }

    public string Path { get; }
    /// <summary>
    /// True only when both the trace and the all-RPC option are on.
    /// </summary>
    public bool TracesAllRpcs => _enabled.Value && _allRpcs.Value;

    public void Rpc(string method, Player sender, int viewId, Player viewOwner, object[] arguments)
        => Write($"RPC {method} from {Describe(sender)} on view {viewId} owned by {Describe(viewOwner)} args [{Join(arguments)}]");

    public void Instantiate(Player creator, string prefab, Vector3 position)
    {
        // The note is added only when we are a client and the creator is the host. On the host
        // itself, the name shown is the real creator.
        var hostNote = creator != null && creator.IsMasterClient && !PhotonNetwork.IsMasterClient ? ThroughHostNote : string.Empty;
        Write($"INSTANTIATE {prefab} by {Describe(creator)}{hostNote} at {position}");
    }

    public void Flight(Player player, string numbers) => Write($"FLIGHT {Describe(player)}: {numbers}");
    public void Stamina(Player player, string numbers) => Write($"STAMINA {Describe(player)}: {numbers}");
    public void Effect(Player player, string text) => Write($"EFFECT {Describe(player)}: {text}");
    public void Finding(string level, Player culprit, string action) => Write($"{level} {Describe(culprit)}: {action}");
    public void Dispose() => _writer.Dispose();

    private void Write(string line)
    {
        // The flag is checked on every line, so turning the trace on or off takes effect at once.
        // The file is still opened and emptied while the trace is off.
        if (!_enabled.Value) return;
        _writer.WriteLine($"[{DateTime.Now.ToString(TimeFormat)}] {line}");
    }

    private string Describe(Player player)
    {
        if (player == null) return Null;
        var host = player.IsMasterClient ? " host" : string.Empty;
        return $"{PlayerNames.Name(player)}#{player.ActorNumber}{host}";
    }

    private string Join(object[] arguments)
    {
        if (arguments == null) return string.Empty;
        var text = new StringBuilder();
        for (var i = 0; i < arguments.Length; i++)
        {
            if (i > 0) text.Append(Separator);
            // Float arrays are written out value by value, because an array's ToString gives only
            // its type name.
            text.Append(arguments[i] is float[] gauge
                ? "[" + string.Join(" ", gauge) + "]"
                : arguments[i] == null ? Null : arguments[i].ToString());
        }
        return text.ToString();
    }

    /// <summary>
    /// Copy the previous session's trace aside before this one overwrites it,
    /// because the capture before a crash is the one worth looking at.
    /// Only files with something in them count.
    /// </summary>
    private void KeepPrevious(string path)
    {
        var previous = new FileInfo(path);
        // For example, a 500-byte trace is simply overwritten and an older copy aside is left as
        // it was.
        if (!previous.Exists || previous.Length < MinimumKeptBytes) return;

        // A trace named "trace.log" is copied to "trace-prev.log", replacing any older copy, so
        // only one previous session is kept.
        var copy = System.IO.Path.Combine(
            previous.DirectoryName,
            System.IO.Path.GetFileNameWithoutExtension(path) + PreviousSuffix + previous.Extension);
        File.Copy(path, copy, true);
    }
}
