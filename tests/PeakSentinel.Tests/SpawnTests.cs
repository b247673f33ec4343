// C1, C2: incoming instantiations refused before they are built, and network items audited once built.
using System.Linq;
using PeakSentinel.Reporting;
using UnityEngine;
using Xunit;

namespace PeakSentinel.Tests;

/// <summary>
/// Each test builds its own Lobby, drives it with script commands through Run, and reads back the
/// log, the findings and the events sent. The `using` declaration disposes the lobby at the end of
/// the test.
/// </summary>
public class SpawnTests
{
    /// <summary>
    /// This is the ending a refused host-only spawn's finding must have. It is shared by the first
    /// test and the theory so both check the same wording.
    /// </summary>
    const string HostOnly = "(only the host may spawn it)";

    [Fact]
    public void HostOnlySpawnOfAnotherPlayerIsNeverBuiltOnAClient()
    {
        // Under "join lobby Host" someone else hosts, so this side is a client and Bob is not the
        // host.
        using var lobby = new Lobby();
        lobby.Run("join lobby Host", "player Bob", "spawn Bob Tornado");
        // "is not there" in the log means the spawn was refused before the object was built. The
        // finding is Blocked rather than Recovered.
        Assert.Contains("[spawn] Tornado of #03 'Bob' is not there", lobby.Log);
        Assert.Contains(lobby.Findings, finding => finding.Name == "Bob" && finding.Kind == FindingKind.Blocked
            && finding.Text.EndsWith("spawned 'Tornado' " + HostOnly));
    }

    [Fact]
    public void ItemOutOfNowhereIsRemovedForEveryoneByTheHost()
    {
        using var lobby = new Lobby();
        // Under "room lobby" this side is the host, so an item Bob could not have had is removed
        // for everyone. The finding is Recovered rather than Blocked.
        lobby.Run("room lobby", "player Bob", "spawn Bob \"0_Items/Flare\"");
        Assert.Contains("[spawn] 0_Items/Flare of #02 'Bob' is not there", lobby.Log);
        // The exact event code and payload sent to Others are pinned here, so any change to the
        // removal message fails this line.
        Assert.Contains("RaiseEvent 204 to Others: {0: 2002}", lobby.Sent);
        Assert.Contains(lobby.Findings, finding => finding.Name == "Bob" && finding.Kind == FindingKind.Recovered
            && finding.Text.EndsWith("spawned 'Flare' out of nowhere (not in their inventory, nothing broken there), removed for everyone"));
    }

    /// <summary>
    /// In the first row, as host, an inventory sync from Bob comes before the spawn, so the Flare
    /// only counts as taken out of the inventory. In the second row, as a client with no sync, the
    /// same spawn is flagged as Cheat and its text has no "removed for everyone".
    /// </summary>
    [Theory]
    [InlineData("room lobby;player Bob;rpc Bob Bob SyncInventoryRPC bytes:030000000600ffffffffffffffff false", FindingKind.Notice,
        "took 'Flare' out of the inventory")]
    [InlineData("join lobby Host;player Bob", FindingKind.Cheat, "spawned 'Flare' out of nowhere (not in their inventory, nothing broken there)")]
    public void ItemFromTheInventoryIsOnlyNotedAndAClientOnlyFlagsAnItemOutOfNowhere(string setup, FindingKind kind, string text)
    {
        using var lobby = new Lobby();
        // The setup string holds several commands split on ';'. The bytes argument of the rpc row
        // is passed on as it stands.
        lobby.Run(setup.Split(';'));
        lobby.Run("spawn Bob \"0_Items/Flare\"");
        // In both rows the item is built and gets a view number. The player number is left open
        // because Bob is #02 under "room lobby" but #03 under "join lobby Host".
        Assert.Matches(@"\[spawn\] 0_Items/Flare of #0\d 'Bob' is view \d+", lobby.Log);
        // The text is compared for equality, not EndsWith, so a trailing "removed for everyone"
        // would fail the Cheat row.
        Assert.Contains(lobby.Findings, finding => finding.Name == "Bob" && finding.Kind == kind && finding.Text == text);
    }

    // Free mobs and the host's events are host-only, found on inactive children too; a mob that is an item is not, and
    // the host may spawn anything.
    [Theory]
    [InlineData("Bob", "Scorpion", true)]
    [InlineData("Bob", "TumbleWeed", true)]
    [InlineData("Bob", "GhostBall", true)]
    [InlineData("Bob", "Storm", true)]
    [InlineData("Bob", "Critter", false)]
    [InlineData("Host", "Scorpion", false)]
    public void OnlyTheHostMaySpawnFreeMobsAndHostEvents(string creator, string prefab, bool refused)
    {
        using var lobby = new Lobby();
        lobby.Run("join lobby Host", "player Bob");
        // Critter carries both Mob and Item, which makes it the row where being an item outweighs
        // being a mob.
        Prefab("Critter", typeof(Mob), typeof(Item));
        // Storm gets no component of its own. Its only Tornado sits on a child that is made
        // inactive before the component is added, so Storm is refused only if the lookup reaches
        // inactive children.
        var cloud = new GameObject("Cloud");
        cloud.SetActive(false);
        cloud.AddComponent<Tornado>();
        // Passing false keeps the child's local transform when it is parented under the registered
        // Storm prefab.
        cloud.transform.SetParent(Prefab("Storm").transform, false);

        lobby.Run($"spawn {creator} {prefab}");
        // Both the log line and the finding must agree with the expected outcome. When Host is the
        // creator, neither may appear.
        Assert.Equal(refused, lobby.Log.Contains($"'{creator}' is not there"));
        Assert.Equal(refused, lobby.Findings.Any(finding => finding.Text.EndsWith($"spawned '{prefab}' {HostOnly}")));
    }

    /// <summary>
    /// Each prefab is made inactive and then registered with Resources under its name, so a spawn
    /// command naming it finds it. The prefab is returned so a caller can attach children, as the
    /// Storm row does.
    /// </summary>
    static GameObject Prefab(string name, params System.Type[] components)
    {
        var prefab = new GameObject(name);
        prefab.SetActive(false);
        foreach (System.Type component in components) prefab.AddComponent(component);
        Resources.Register(name, prefab);
        return prefab;
    }
}
