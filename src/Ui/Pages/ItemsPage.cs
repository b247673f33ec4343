using PeakSentinel.Reporting;
using PeakSentinel.Settings;

namespace PeakSentinel.Ui.Pages;

/// <summary>Who may spawn an item, and what is removed when someone hands you one.</summary>
public sealed class ItemsPage : ITabPage
{
    const string Header = "Item spawn blocker";
    const string BlockLabel = "Block cheat item spawns (spawners, forged pickups and inventories)";
    const string AllowMineLabel = "Allow my own spawns (host)";
    const string RefuseForcedLabel = "Refuse items forced into my hands (when not host)";
    const string BlockHint = "cheat item spawns and forged pickups are refused, the item is never created";
    const string AllowMineHint = "your own spawner keeps working";
    const string RefuseForcedHint = "an item forced into your hands is removed from your inventory";

    readonly FeedSection _feed;

    /// <summary>The item toggles and the list inside one page.</summary>
    public ItemsPage(PageContext context, UnityEngine.Transform page, ProtectionSettings protection)
    {
        context.Ui.Header(page, Header);
        var bind = context.Binder;
        // Bound straight into the page without a scroll; three toggles fit.
        bind.Bind(page, BlockLabel, protection.BlockCheatSpawns);
        // Refusing a spawn for everyone needs the host. As a client the hint reports NeedsHost.
        bind.Hint(page, 0, BlockHint, host => host ? HintScope.Everyone : HintScope.NeedsHost);
        bind.Bind(page, AllowMineLabel, protection.AllowMySpawns);
        // Own spawns only matter when hosting.
        bind.Hint(page, 0, AllowMineHint, host => host ? HintScope.You : HintScope.NeedsHost);
        bind.Bind(page, RefuseForcedLabel, protection.RefuseForcedPickups);
        // As host this is NotNeeded; as a client it affects only your own inventory.
        bind.Hint(page, 0, RefuseForcedHint, host => host ? HintScope.NotNeeded : HintScope.You);
        _feed = new FeedSection(context, page, FindingCategory.Items);
    }

    /// <summary>Refreshes the item feed; the toggles are live on their own.</summary>
    public void Refresh() => _feed.Refresh();
}
