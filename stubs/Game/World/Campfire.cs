// Stand-in of the game's Campfire: its state and burn time, the Light/Extinguish RPCs, and the check that
// everyone is near before it can be lit (both EveryoneInRange overloads are patched), from the characters' positions.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public class Campfire : MonoBehaviour
{
    public enum FireState
    {
        Off,
        Lit,
        Spent,
    }

    /// <summary>Every live campfire (the game keeps it private; src reads it by reflection).</summary>
    private static List<Campfire> ALL_CAMPFIRES = new List<Campfire>();

    public FireState state;

    /// <summary>Seconds the fire has been burning.</summary>
    public float beenBurningFor;

    public float moraleBoostRadius = 10f;

    /// <summary>Whether lighting this fire ends a short run.</summary>
    public bool miniRunEnding;

    public bool Lit => state == FireState.Lit;

    private void Awake()
    {
        ALL_CAMPFIRES.Add(this);
    }

    private void Update()
    {
        if (state == FireState.Lit)
        {
            beenBurningFor += Time.deltaTime;
        }
    }

    private void OnDestroy()
    {
        ALL_CAMPFIRES.Remove(this);
    }

    /// <summary>Forgets every campfire (GameLevel.ResetWorld).</summary>
    internal static void ClearAll() => ALL_CAMPFIRES.Clear();

    public bool IsMiniRunEndingCampfire() => miniRunEnding;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EveryoneInRange(float range) => Missing(range).Count == 0;

    /// <summary>As above; printout names everyone too far away, with the distance in metres.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool EveryoneInRange(out string printout, float range)
    {
        List<Character> missing = Missing(range);
        if (missing.Count == 0)
        {
            printout = string.Empty;
            return true;
        }

        StringBuilder text = new StringBuilder(LocalizedText.GetText("CANTLIGHT")).Append('\n');
        foreach (Character character in missing)
        {
            float distance = (transform.position - character.Center).magnitude;
            text.Append('\n').Append(character.photonView.Owner.NickName).Append(' ')
                .Append(Mathf.RoundToInt(distance * CharacterStats.unitsToMeters)).Append('m');
        }
        printout = text.ToString();
        return false;
    }

    /// <summary>The players' characters (no bots) whose centre is within the radius of the fire.</summary>
    public List<Character> PlayerCharactersInRadius(float radius)
    {
        List<Character> inRadius = new List<Character>();
        foreach (Character character in Players())
        {
            if ((character.Center - transform.position).sqrMagnitude <= radius * radius)
            {
                inRadius.Add(character);
            }
        }
        return inRadius;
    }

    public void Light_Rpc(bool updateSegment, float burnTime)
    {
        state = FireState.Lit;
        beenBurningFor = burnTime;
    }

    public void Extinguish_Rpc()
    {
        state = FireState.Spent;
    }

    // The living players' characters outside the range.
    private List<Character> Missing(float range)
    {
        List<Character> inRange = PlayerCharactersInRadius(range);
        List<Character> missing = new List<Character>();
        foreach (Character character in Players())
        {
            if (!character.data.dead && !inRange.Contains(character))
            {
                missing.Add(character);
            }
        }
        return missing;
    }

    private static IEnumerable<Character> Players()
    {
        foreach (Character character in Character.AllCharacters)
        {
            if (character != null && !character.isBot && character.photonView != null && character.photonView.Owner != null)
            {
                yield return character;
            }
        }
    }
}
