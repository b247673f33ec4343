/*
 * Decides whether a force on a victim has an ordinary cause linked to the sender. Ordinary causes
 * are poison, or a loose item of the sender's within 6 m unless the sender is blamed for spawning
 * items. The others are a rescue hook or frog tongue they own pulling the victim, a mushroom
 * effect, or an environment mark. The push and knockdown audits both rely on it.
 */
using UnityEngine;
using Photon.Pun;
using PeakSentinel.Game;
using PeakSentinel.Detection.Flight;

namespace PeakSentinel.Detection;

public sealed class LegitForces
{
    private const float ThrownReach = 6f;

    private readonly ItemLocator _locator;
    private readonly CookingEchoes _cooking;
    private readonly EnvironmentMarks _traps;
    private readonly SpawnBlame _blame;

    public LegitForces(ItemLocator locator, CookingEchoes cooking, EnvironmentMarks traps, SpawnBlame blame)
    {
        _blame = blame;
        _traps = traps;
        _locator = locator;
        _cooking = cooking;
    }

    public bool Explains(Photon.Realtime.Player sender, Character victim)
    {
        if (victim.refs.afflictions.GetCurrentStatus(CharacterAfflictions.STATUSTYPE.Poison) > 0f) return true;
        // A blamed sender cannot use dropped items as an excuse.
        if (!_blame.Blames(sender) && _locator.LooseItemNear(sender, victim.Center, ThrownReach)) return true;
        return PullsVictim(sender, victim) || _cooking.Explains<Action_RandomMushroomEffect>(victim) || _traps.CauseOf(victim) != null;
    }

    private bool PullsVictim(Photon.Realtime.Player sender, Character victim)
    {
        foreach (var item in Item.ALL_ITEMS)
        {
            if (item == null || item.photonView == null || item.photonView.OwnerActorNr != sender.ActorNumber) continue;
            // Checks every item the sender owns, not just the one in hand.
            if (item.TryGetComponent(out RescueHook hook) && GameInternals.IsPulling(hook, victim)) return true;
            FrogTongue tongue = item.GetComponentInChildren<FrogTongue>();
            if (tongue != null && GameInternals.TargetOf(tongue) == victim) return true;
        }
        return false;
    }
}
