using System.Collections.Generic;
using PeakSentinel.Reporting;
using Photon.Pun;
using Portningsbolaget.Platforms;
using UnityEngine;

namespace PeakSentinel.Ui;
using Photon.Realtime;

// One Sprite per player's platform user id, fetched once through the platform's avatar
// lookup and kept, so the list's rebuilds do not ask for it again.
public sealed class AvatarCache
{
    const string UserIdProperty = "UserID";

    readonly Dictionary<string, Sprite> _avatars = new();
    readonly HashSet<string> _requested = new();

    // Bumped each time a portrait arrives.
    public int Version { get; private set; }

    /// <summary>
    /// Returns null until the portrait has arrived. Callers watch Version to know when to ask
    /// again.
    /// </summary>
    public Sprite Of(Player player)
    {
        var value = player.CustomProperties[UserIdProperty];
        if (value is not string id) return null;
        if (_avatars.TryGetValue(id, out var sprite)) return sprite;
        // An id is requested at most once, so it is never retried. This holds even when the
        // platform differs, the id does not parse, or no texture comes back.
        if (_requested.Add(id) && PlayerPlatforms.SharesMine(player) && ulong.TryParse(id, out var userId))
        {
            PlatformManager.Platform.GetAvatarAsync(userId, texture => Store(id, texture));
        }
        return null;
    }

    void Store(string id, Texture2D texture)
    {
        if (texture == null) return;
        _avatars[id] = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        Version++;
    }
}
