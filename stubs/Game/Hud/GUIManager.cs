// Stand-in of the game's GUIManager: every frame it works out whether an open window frees the cursor and blocks the player's input.
using System.Runtime.CompilerServices;
using UnityEngine;

public class GUIManager : MonoBehaviour
{
    public bool windowShowingCursor;

    public bool windowBlockingInput;

    private void Update()
    {
        UpdateWindowStatus();
    }

    /// <summary>None of the game's own windows is ever open here.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateWindowStatus()
    {
        windowShowingCursor = false;
        windowBlockingInput = false;
    }
}
