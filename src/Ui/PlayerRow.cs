using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PeakSentinel.Reporting;

namespace PeakSentinel.Ui
{
    /// <summary>One player's line in the Players tab: what they look like, what is happening
    /// to them and what Sentinel found. Their name on its own opens their page; reused between
    /// refreshes instead of being rebuilt. The columns are fixed-width placeholders filled in when
    /// the row is arranged.</summary>
    public sealed class PlayerRow
    {
        /// <summary>
        /// Takes labels and an image that were created elsewhere. The row only holds on to them, so
        /// a refresh can rewrite them in place.
        /// </summary>
        public PlayerRow(TextMeshProUGUI name, Image face, TextMeshProUGUI life, TextMeshProUGUI problems,
                         TextMeshProUGUI ping)
        {
            Life = life;
            Name = name;
            Face = face;
            Problems = problems;
            Ping = ping;
        }

        public TextMeshProUGUI Name { get; }
        public Image Face { get; }
        public TextMeshProUGUI Life { get; }
        public TextMeshProUGUI Problems { get; }
        public TextMeshProUGUI Ping { get; }
    }
}
