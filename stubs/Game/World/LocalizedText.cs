// Stand-in of the game's LocalizedText: the English text of a localization key.
using System.Collections.Generic;

public static class LocalizedText
{
    private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
    {
        ["CANTLIGHT"] = "Everyone needs to be near the campfire to light it.",
    };

    /// <summary>The text of the key; an unknown key comes back as it is.</summary>
    public static string GetText(string id, bool printDebug = true) => Texts.TryGetValue(id, out string text) ? text : id;
}
