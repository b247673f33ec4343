// Stand-in of the game's CharacterStats: the scale from world units to shown metres.
public class CharacterStats
{
    public static float unitsToMeters = 1f;
}
