// Stand-in of the game's Portningsbolaget.Platforms (PlatformManager, PlatformUtility): the platform we play on and its avatar lookup.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Portningsbolaget.Platforms;

public static class PlatformUtility
{
    public enum PlatformFamily
    {
        None,
        PC,
        Mac,
        PlayStation,
        Xbox,
        Switch,
        Android,
        Mobile,
        iOS,
    }
}

public static class PlatformManager
{
    public static Platform Platform { get; set; } = new Platform();
}

/// <summary>The platform service.</summary>
public class Platform
{
    /// <summary>Size of the blank portrait the lookup answers with.</summary>
    private const int AvatarSize = 32;

    public PlatformUtility.PlatformFamily PlatformFamily { get; set; } = PlatformUtility.PlatformFamily.PC;

    /// <summary>Answers on the next frame, as the service does later, with a blank portrait.</summary>
    public void GetAvatarAsync(ulong userId, Action<Texture2D> callback)
    {
        AvatarReplies.Queue(() => callback(new Texture2D(AvatarSize, AvatarSize, TextureFormat.RGBA32, false)));
    }

    // Delivers the queued answers from the player loop.
    private sealed class AvatarReplies : MonoBehaviour
    {
        private static AvatarReplies s_runner;

        private readonly List<Action> _pending = new List<Action>();

        public static void Queue(Action reply)
        {
            if (s_runner == null)
            {
                s_runner = new GameObject("PlatformAvatarReplies").AddComponent<AvatarReplies>();
            }
            s_runner._pending.Add(reply);
        }

        private void Update()
        {
            Action[] due = _pending.ToArray();
            _pending.Clear();
            foreach (Action reply in due)
            {
                reply();
            }
        }
    }
}
