using UnityEngine;

namespace PeakSentinel.Ui
{
    /// <summary>Pieces of rich text, shared by the rows of the log, the Items tab and the Players
    /// tab's problem column.</summary>
    public static class RichText
    {
        /// <summary>Draws <paramref name="text"/> in the warning colour.</summary>
        public static string Warning(string text) => Paint(text, UiPalette.Suspicious);

        /// <summary>Wraps <paramref name="text"/> in a colour tag of its own.</summary>
        public static string Paint(string text, Color color) => "<color=#" + ColorUtility.ToHtmlStringRGB(color) + ">" + text + "</color>";
    }
}
