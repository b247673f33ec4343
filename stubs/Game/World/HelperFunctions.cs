// Stand-in of the game's HelperFunctions: the layer masks of its physics queries.
public static class HelperFunctions
{
    public enum LayerType
    {
        AllPhysical,
        TerrainMap,
        Terrain,
        Map,
    }

    /// <summary>The layer the host puts the ground on (as GameObject.layer); characters stay off it.</summary>
    public const int TerrainLayer = 20;

    /// <summary>The layer of the map's fixed pieces (rocks, bridges, ledges).</summary>
    public const int MapLayer = 21;

    public static int GetMask(LayerType layerType)
    {
        switch (layerType)
        {
            case LayerType.Terrain:
                return 1 << TerrainLayer;
            case LayerType.Map:
                return 1 << MapLayer;
            case LayerType.TerrainMap:
                return 1 << TerrainLayer | 1 << MapLayer;
            default:
                return ~0;
        }
    }
}
