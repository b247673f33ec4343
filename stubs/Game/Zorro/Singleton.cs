// Stand-in of the game's Zorro.Core.Singleton<T> and SingletonAsset<T>: the one live instance of a scene object or asset.
using System;
using UnityEngine;

namespace Zorro.Core;

public class Singleton<T> : MonoBehaviour where T : class
{
    private static T s_instance;

    /// <summary>The instance set last, else the first live active object that has a T; null when there is none.</summary>
    public static T Instance
    {
        get
        {
            if (s_instance is UnityEngine.Object known && known == null)
            {
                s_instance = null;
            }
            if (s_instance == null)
            {
                foreach (GameObject candidate in EngineLoop.GameObjects)
                {
                    if (candidate.activeInHierarchy && candidate.GetComponent(typeof(T)) is T found)
                    {
                        s_instance = found;
                        break;
                    }
                }
            }
            return s_instance;
        }
        set => s_instance = value;
    }
}

public class SingletonAsset<T> : ScriptableObject where T : class
{
    private static T s_instance;

    /// <summary>The asset set last; an empty one is made when none was set.</summary>
    public static T Instance
    {
        get => s_instance ??= (T)Activator.CreateInstance(typeof(T), true);
        set => s_instance = value;
    }
}
