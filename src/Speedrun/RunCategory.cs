namespace PeakSentinel.Speedrun
{
    // The speedrun category preset. Saved in the config by member name, and the Speedrun tab
    // shows one button per member in this order.
    public enum RunCategory
    {
        NoMajorGlitches,
        Glitched,
        Any
    }
}
