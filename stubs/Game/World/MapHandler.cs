// Stand-in of the game's MapHandler (a Singleton), Segment and Biome: the biome order of the map and the segment
// the players are in, plain values the host sets.
using System.Collections.Generic;
using UnityEngine;
using Zorro.Core;

/// <summary>The map's stretches between campfires.</summary>
public enum Segment
{
    Beach,
    Tropics,
    Alpine,
    Caldera,
    TheKiln,
    Peak,
    TheVoid,
}

public class Biome : MonoBehaviour
{
    public enum BiomeType
    {
        Shore,
        Tropics,
        Alpine,
        Mesa,
        Roots,
        Volcano,
        Peak,
    }
}

public class MapHandler : Singleton<MapHandler>
{
    /// <summary>The biomes of this map in climbing order.</summary>
    public List<Biome.BiomeType> biomes = new List<Biome.BiomeType>();

    public Segment currentSegment;

    public Segment GetCurrentSegment() => currentSegment;
}
