// Stand-in of BepInEx's BepInEx.Configuration.AcceptableValueBase and AcceptableValueRange<T>: clamps a setting into its range.
using System;

namespace BepInEx.Configuration;

public abstract class AcceptableValueBase
{
    /// <summary>The acceptable value nearest to value.</summary>
    public abstract object Clamp(object value);
}

public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
{
    public AcceptableValueRange(T minValue, T maxValue)
    {
        MinValue = minValue;
        MaxValue = maxValue;
    }

    public T MinValue { get; }

    public T MaxValue { get; }

    public override object Clamp(object value)
    {
        if (MinValue.CompareTo(value) > 0) return MinValue;
        if (MaxValue.CompareTo(value) < 0) return MaxValue;
        return value;
    }
}
