// Stand-in of Photon's ExitGames.Client.Photon.Hashtable: a Dictionary<object,object> whose indexer gives null for a missing key and whose foreach yields DictionaryEntry.
using System.Collections.Generic;

namespace ExitGames.Client.Photon;

public class Hashtable : Dictionary<object, object>
{
    /// <summary>A missing key reads as null, where a plain Dictionary would throw.</summary>
    public new object this[object key]
    {
        get => key != null && TryGetValue(key, out object value) ? value : null;
        set => base[key] = value;
    }

    /// <summary>Entries come out as DictionaryEntry, so <c>foreach (DictionaryEntry entry in table)</c> compiles.</summary>
    public new IEnumerator<System.Collections.DictionaryEntry> GetEnumerator()
    {
        foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this)
            yield return new System.Collections.DictionaryEntry(pair.Key, pair.Value);
    }
}
