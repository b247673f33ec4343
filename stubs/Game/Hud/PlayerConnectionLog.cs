// Stand-in of the game's PlayerConnectionLog: the on-screen connection feed; each line is printed to the console.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class PlayerConnectionLog : MonoBehaviour
{
    /// <summary>The feed's text, whose font others copy.</summary>
    public TextMeshProUGUI text;

    /// <summary>Every line shown so far (host program and tests).</summary>
    public readonly List<string> Messages = new List<string>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        text = gameObject.AddComponent<TextMeshProUGUI>();
    }

    public void AddMessage(string message)
    {
        Messages.Add(message);
        Console.WriteLine("[feed] " + message);
    }
}
