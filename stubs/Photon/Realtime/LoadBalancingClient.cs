// Stand-in of Photon's Photon.Realtime.LoadBalancingClient: the client of this process; every send is kept as one line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ExitGames.Client.Photon;

namespace Photon.Realtime;

public class LoadBalancingClient
{
    internal readonly List<string> Outbox = new List<string>();

    internal Action<string> Sent;

    /// <summary>Null outside a room.</summary>
    internal Room CurrentRoom { get; set; }

    internal Player LocalPlayer { get; set; }

    /// <summary>Sends an event to the room: outside a room nothing is sent and the result is false.</summary>
    public bool OpRaiseEvent(byte eventCode, object customEventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
    {
        if (CurrentRoom == null) return false;
        RaiseEventOptions options = raiseEventOptions ?? new RaiseEventOptions();
        string to = options.TargetActors != null ? "actors " + string.Join(", ", options.TargetActors) : options.Receivers.ToString();
        string caching = options.CachingOption == EventCaching.DoNotCache ? string.Empty : " (" + options.CachingOption + ")";
        string unreliable = sendOptions.Reliability ? string.Empty : " (unreliable)";
        Record("RaiseEvent " + eventCode + " to " + to + caching + unreliable + ": " + Describe(customEventContent));
        return true;
    }

    /// <summary>Keeps one send line and tells the listeners.</summary>
    internal void Record(string line)
    {
        Outbox.Add(line);
        Sent?.Invoke(line);
    }

    /// <summary>A value as it appears in a send line: strings quoted, tables as {key: value}, arrays as [..], views by id.</summary>
    internal static string Describe(object value)
    {
        switch (value)
        {
            case null:
                return "null";
            case string text:
                return "\"" + text + "\"";
            case Hashtable table:
                return "{" + string.Join(", ", table.Select(pair => Describe(pair.Key) + ": " + Describe(pair.Value))) + "}";
            case Photon.Pun.PhotonView view:
                return "view " + view.ViewID;
            case Array items:
                return "[" + string.Join(", ", items.Cast<object>().Select(Describe)) + "]";
            case IFormattable formattable:
                return formattable.ToString(null, CultureInfo.InvariantCulture);
            default:
                return value.ToString();
        }
    }

    /// <summary>RPC arguments after the call: nothing when there are none.</summary>
    internal static string DescribeArguments(object[] arguments) =>
        arguments == null || arguments.Length == 0 ? string.Empty : ": " + string.Join(", ", arguments.Select(Describe));
}
