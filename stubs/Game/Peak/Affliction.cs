// Stand-in of the game's Peak.Afflictions.Affliction: an effect a character carries, known by its type.
namespace Peak.Afflictions;

public class Affliction
{
    /// <summary>The types src names; the game casts them from the ints it sends.</summary>
    public enum AfflictionType
    {
        PoisonOverTime,
        InfiniteStamina,
        FasterBoi,
        Cold,
        Antidote,
        Shellshocked,
        InfectionRecovery,
        StaminaAura,
        LowGravOn,
        AddedJump,
        AddedMaxJump,
    }

    private readonly AfflictionType _type;

    public Affliction(AfflictionType type)
    {
        _type = type;
    }

    public AfflictionType GetAfflictionType() => _type;
}
