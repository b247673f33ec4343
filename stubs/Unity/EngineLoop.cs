// Stand-in of Unity's player loop, for the host program and tests: frames of FixedUpdate, trigger messages,
// Update and end-of-frame destruction, and a reset between runs.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace UnityEngine;

public static class EngineLoop
{
    // Unity's maximumDeltaTime: one frame never runs more than this much fixed-step time.
    const double MaximumDeltaTime = 1.0 / 3.0;

    const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    static readonly Dictionary<(Type, string), MethodInfo> s_messages = new();
    static double s_fixedBacklog;

    /// <summary>The live game objects, in creation order.</summary>
    public static IEnumerable<GameObject> GameObjects => GameObject.Live.ToArray();

    /// <summary>
    /// One frame: the clocks advance by Time.deltaTime, FixedUpdate and OnTriggerStay run once per fixed step
    /// due, then Update on every enabled behaviour of an active object, then this frame's destroys. A key
    /// pressed before the frame reads as pressed during it only.
    /// </summary>
    public static void RunFrame()
    {
        Keyboard.current.BeginFrame();
        Time.Advance();
        if (Time.fixedDeltaTime > 0f)
        {
            s_fixedBacklog += Math.Min((double)Time.deltaTime * Time.timeScale, MaximumDeltaTime);
            while (s_fixedBacklog >= Time.fixedDeltaTime)
            {
                s_fixedBacklog -= Time.fixedDeltaTime;
                FixedStep();
            }
        }
        foreach (MonoBehaviour behaviour in GameObject.ActiveComponents<MonoBehaviour>())
            if (behaviour.isActiveAndEnabled)
                Send(behaviour, "Update");
        Object.DestroyPending();
        Keyboard.current.EndFrame();
    }

    /// <summary>Runs frames for that much (unscaled) time.</summary>
    public static void Run(float seconds)
    {
        int frames = (int)Math.Ceiling(seconds / Time.deltaTime - 0.001);
        for (int frame = 0; frame < frames; frame++)
            RunFrame();
    }

    /// <summary>
    /// Destroys every live object at once (their OnDestroy runs), and puts the clocks, the keyboard, the
    /// event system, the clipboard and the Resources registry back to their start.
    /// </summary>
    public static void Reset()
    {
        foreach (GameObject gameObject in GameObject.Live.ToArray())
            if (!gameObject.Destroyed && gameObject.transform.parent == null)
                gameObject.DestroyNow();
        foreach (GameObject gameObject in GameObject.Live.ToArray())
            gameObject.DestroyNow();
        Object.ClearPending();
        Time.Reset();
        s_fixedBacklog = 0;
        Keyboard.current.Clear();
        EventSystem.Clear();
        GUIUtility.systemCopyBuffer = string.Empty;
        Resources.Clear();
    }

    static void FixedStep()
    {
        foreach (MonoBehaviour behaviour in GameObject.ActiveComponents<MonoBehaviour>())
            if (behaviour.isActiveAndEnabled)
                Send(behaviour, "FixedUpdate");

        // Every pair of active colliders on different objects whose bounds overlap; Unity sends trigger
        // messages to disabled behaviours too.
        List<Collider> colliders = Physics.ActiveColliders();
        foreach (Collider collider in colliders)
            foreach (Collider other in colliders)
                if (collider.gameObject != other.gameObject && collider.bounds.Intersects(other.bounds))
                    foreach (Component component in collider.gameObject.Components.ToArray())
                        if (component is MonoBehaviour behaviour && !behaviour.Destroyed && !other.Destroyed)
                            Send(behaviour, "OnTriggerStay", other);
    }

    /// <summary>
    /// Calls the message if the behaviour's class (or a base class) declares it. An exception is written to the
    /// error stream and the loop goes on, as Unity logs it; with rethrow it reaches the caller instead.
    /// </summary>
    internal static void Send(MonoBehaviour behaviour, string message, object argument = null, bool rethrow = false)
    {
        MethodInfo method = Find(behaviour.GetType(), message, argument == null ? 0 : 1);
        if (method == null) return;
        try
        {
            method.Invoke(behaviour, argument == null ? null : new[] { argument });
        }
        catch (TargetInvocationException error) when (error.InnerException != null)
        {
            if (rethrow) ExceptionDispatchInfo.Capture(error.InnerException).Throw();
            Console.Error.WriteLine("Exception in " + behaviour.GetType().FullName + "." + message + ": " + error.InnerException);
        }
    }

    static MethodInfo Find(Type type, string message, int parameters)
    {
        if (s_messages.TryGetValue((type, message), out MethodInfo known)) return known;
        MethodInfo found = null;
        for (Type at = type; found == null && at != null && at != typeof(MonoBehaviour); at = at.BaseType)
            foreach (MethodInfo method in at.GetMethods(Declared))
                if (method.Name == message && method.GetParameters().Length == parameters && !method.IsGenericMethodDefinition)
                {
                    found = method;
                    break;
                }
        s_messages[(type, message)] = found;
        return found;
    }
}
