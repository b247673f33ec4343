using UnityEngine;

namespace PeakSentinel.Ui
{
    // The colours the window uses: warm ivory and cream faces, dark amber ink for
    // text, and brighter tints for the suspicion tiers, badge states and platforms.
    public static class UiPalette
    {
        // Control faces, from idle to selected.
        public static Color Idle { get; } = new Color(0.82f, 0.75f, 0.63f, 1f);
        public static Color Hover { get; } = new Color(0.9f, 0.84f, 0.74f, 1f);
        public static Color Selected { get; } = new Color(0.96f, 0.91f, 0.81f, 1f);
        /// <summary>
        /// A shade darker than Idle, so control faces stand out lighter than the panel behind them.
        /// </summary>
        public static Color PanelFill { get; } = new Color(0.76f, 0.69f, 0.56f, 1f);
        public static Color Ink { get; } = new Color(0.36f, 0.25f, 0.15f, 1f);
        public static Color InnerHighlight { get; } = new Color(0.99f, 0.94f, 0.85f, 1f);
        public static Color CardFill { get; } = new Color(0.89f, 0.83f, 0.73f, 1f);
        /// <summary>
        /// The only translucent colour. Input fields also use it to mark selected text.
        /// </summary>
        public static Color BarBackground { get; } = new Color(0.58f, 0.48f, 0.36f, 0.6f);
        public static Color BarHandle { get; } = new Color(0.8f, 0.71f, 0.58f, 1f);
        public static Color Text { get; } = new Color(0.28f, 0.21f, 0.14f, 1f);
        // Suspicion tiers.
        public static Color Suspicious { get; } = new Color(0.74f, 0.38f, 0.02f, 1f);
        public static Color Cheat { get; } = new Color(0.62f, 0.1f, 0.07f, 1f);
        /// <summary>
        /// Also colours the placeholder text of input fields.
        /// </summary>
        public static Color Notice { get; } = new Color(0.45f, 0.37f, 0.27f, 1f);
        // Brighter hues for the badge.
        public static Color CheatBright { get; } = new Color(0.95f, 0.18f, 0.12f, 1f);
        public static Color SuspiciousBright { get; } = new Color(1f, 0.6f, 0.1f, 1f);
        public static Color Clean { get; } = new Color(0.2f, 0.42f, 0.14f, 1f);
        // Platform marks.
        public static Color PlayStation { get; } = new Color(0.12f, 0.31f, 0.63f, 1f);
        public static Color Xbox { get; } = new Color(0.18f, 0.49f, 0.18f, 1f);
        public static Color Switch { get; } = new Color(0.78f, 0.06f, 0.18f, 1f);
    }
}
