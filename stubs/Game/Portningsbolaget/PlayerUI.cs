// Stand-in of the game's Portningsbolaget.PlayerUI: one player's row in the pause menu, with the portrait.
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;

namespace Portningsbolaget;

public class PlayerUI : MonoBehaviour
{
    public Image playerAvatar;

    private void Awake()
    {
        GameObject avatar = new GameObject("PlayerAvatar", typeof(RectTransform), typeof(Image));
        avatar.transform.SetParent(transform, false);
        playerAvatar = avatar.GetComponent<Image>();
    }

    /// <summary>The row is (re)filled for that player; the game reuses rows.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Initialize(Photon.Realtime.Player player)
    {
    }
}
