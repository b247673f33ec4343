/*
 * Reads the current room's custom properties on every call and keeps no state, so outside a room
 * nothing counts as tied. A key counts when it has the link prefix, names the actor on either side
 * of the pair, and its payload marks it tied.
 */
using System;
using System.Collections;
using Photon.Pun;

namespace PeakSentinel.Detection.Flight;

/// <summary>
/// Reads the room properties another mod keeps for rope links, to tell whether a player is tied.
/// </summary>
public sealed class RopeLinks
{
    // Keys look like "rkb.link.{actor}_{actor}", values like "...|1|..." with 1 meaning tied.
    private const string LinkPrefix = "rkb.link.";
    private const char PairSeparator = '_';
    private const char PayloadSeparator = '|';
    private const string Tied = "1";
    private const int TiedIndex = 1;

    public bool IsTied(int actor)
    {
        if (!PhotonNetwork.InRoom)
        {
            return false;
        }
        foreach (DictionaryEntry entry in PhotonNetwork.CurrentRoom.CustomProperties)
        {
            // Entries whose key or value is not a string are skipped, not errors.
            if (entry.Key is string key && key.StartsWith(LinkPrefix)
                && entry.Value is string payload
                && Involves(key, actor)
                && IsTiedPayload(payload))
            {
                return true;
            }
        }
        return false;
    }

    private bool Involves(string key, int actor)
    {
        // For "rkb.link.3_7" the pair is "3" and "7", so actors 3 and 7 both match; any other
        // number of parts matches nobody.
        string[] pair = key.Substring(LinkPrefix.Length).Split(PairSeparator);
        if (pair.Length != 2)
        {
            return false;
        }
        return int.TryParse(pair[0], out int first) && first == actor
            || int.TryParse(pair[1], out int second) && second == actor;
    }

    private bool IsTiedPayload(string payload)
    {
        string[] parts = payload.Split(PayloadSeparator);
        // "a|1|b" splits into three parts with "1" at index 1, so it is tied; a payload without a
        // separator has one part and is not.
        return parts.Length > TiedIndex && parts[TiedIndex] == Tied;
    }
}
