// Stand-in of Unity's application-wide services (UnityEngine.Application, Resources, GUIUtility, Random and
// UnityEngine.SceneManagement): values the host sets, and a prefab registry the game stand-in fills.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Application
    {
        /// <summary>The game's version string; the host sets it.</summary>
        public static string version { get; set; } = "1.0";
    }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> s_prefabs = new();

        /// <summary>Makes Load answer with this prefab for the path. The prefab is kept inactive, so it gets no Update.</summary>
        public static void Register(string path, GameObject prefab)
        {
            prefab.SetActive(false);
            s_prefabs[path] = prefab;
        }

        /// <summary>The registered prefab, or null for an unknown path.</summary>
        public static T Load<T>(string path) where T : Object =>
            path != null && s_prefabs.TryGetValue(path, out GameObject prefab) ? prefab as T : null;

        internal static void Clear() => s_prefabs.Clear();
    }

    public static class GUIUtility
    {
        /// <summary>The clipboard: keeps what was copied.</summary>
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }

    /// <summary>Only named (src scans it for foreign patches).</summary>
    public static class Random
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>The name GetActiveScene reports; the host sets it.</summary>
        public static string ActiveSceneName { get; set; } = string.Empty;

        public static Scene GetActiveScene() => new Scene { name = ActiveSceneName };
    }
}
