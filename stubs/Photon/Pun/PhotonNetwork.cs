// Stand-in of Photon's Photon.Pun.PhotonNetwork: the room state, the live views, and incoming traffic handled in PUN's order (OnEvent → ExecuteRpc / NetworkInstantiate).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun;

public static partial class PhotonNetwork
{
    /// <summary>View ids of one actor lie in [actor * MAX_VIEW_IDS, (actor + 1) * MAX_VIEW_IDS); scene views below it.</summary>
    public static readonly int MAX_VIEW_IDS = 1000;

    private static readonly Dictionary<int, PhotonView> Views = new Dictionary<int, PhotonView>();

    public static LoadBalancingClient NetworkingClient { get; } = new LoadBalancingClient();

    public static ServerSettings PhotonServerSettings { get; } = new ServerSettings();

    /// <summary>Null outside a room.</summary>
    public static Room CurrentRoom => NetworkingClient.CurrentRoom;

    public static bool InRoom => CurrentRoom != null;

    /// <summary>Always set; outside a room it is a placeholder with actor number -1.</summary>
    public static Photon.Realtime.Player LocalPlayer => NetworkingClient.LocalPlayer;

    public static Photon.Realtime.Player MasterClient => CurrentRoom?.GetPlayer(CurrentRoom.MasterClientId);

    public static bool IsMasterClient => LocalPlayer.IsMasterClient;

    /// <summary>The room's players by actor number; empty outside a room.</summary>
    public static Photon.Realtime.Player[] PlayerList =>
        CurrentRoom == null ? new Photon.Realtime.Player[0] : CurrentRoom.Players.Values.OrderBy(player => player.ActorNumber).ToArray();

    /// <summary>Server milliseconds: they advance with Unity's unscaled time.</summary>
    public static int ServerTimestamp => (int)Math.Round(Time.unscaledTime * 1000d);

    public static int GetPing() => Ping;

    public static PhotonView GetPhotonView(int viewID) =>
        Views.TryGetValue(viewID, out PhotonView view) && view != null ? view : null;

    /// <summary>Our call that hands the host to a player: any client may send it (the room takes it as
    /// long as that player is still in); it is a send.</summary>
    public static bool SetMasterClient(Photon.Realtime.Player masterClientPlayer)
    {
        if (!InRoom || masterClientPlayer == null || CurrentRoom.GetPlayer(masterClientPlayer.ActorNumber) == null) return false;
        NetworkingClient.Record("SetMasterClient " + masterClientPlayer);
        CurrentRoom.MasterClientId = masterClientPlayer.ActorNumber;
        return true;
    }

    /// <summary>Incoming event from the room: RPCs, instantiations and destroys are carried out, other codes only arrive.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void OnEvent(EventData photonEvent)
    {
        s_delivered = true;
        Photon.Realtime.Player originatingPlayer = CurrentRoom?.GetPlayer(photonEvent.Sender);
        switch (photonEvent.Code)
        {
            case 200:
                ExecuteRpc(photonEvent.CustomData as Hashtable, originatingPlayer);
                break;
            case 202:
                NetworkInstantiate(photonEvent.CustomData as Hashtable, originatingPlayer);
                break;
            case 204:
                if (photonEvent.CustomData is Hashtable destroy && destroy[(byte)0] is int viewId)
                {
                    PhotonView view = GetPhotonView(viewId);
                    if (view != null) RemoveInstantiatedGO(view.gameObject, true);
                }
                break;
        }
    }

    /// <summary>Runs an RPC (keys 0 view, 3 name or 5 index into RpcList, 4 arguments) on the components of the view's object that have that method.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ExecuteRpc(Hashtable rpcData, Photon.Realtime.Player sender)
    {
        // Only the RPC that ReceiveRpc delivers counts, not one an audit runs here on its way (an undo to All).
        if (rpcData == s_receivedRpc) s_rpcLetThrough = true;
        if (rpcData == null || !(rpcData[(byte)0] is int viewId)) return;
        PhotonView view = GetPhotonView(viewId);
        string methodName = rpcData[(byte)5] is byte index
            ? PhotonServerSettings.RpcList.ElementAtOrDefault(index)
            : rpcData[(byte)3] as string;
        if (view == null || methodName == null) return;

        object[] arguments = rpcData[(byte)4] as object[] ?? new object[0];
        bool ran = false;
        foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>())
        {
            MethodInfo method = FindRpcMethod(behaviour.GetType(), methodName, arguments);
            if (method == null) continue;
            ran = true;
            Invoke(method, behaviour, arguments);
        }
        Executed?.Invoke(methodName + " on view " + viewId + " from " + (sender == null ? "nobody" : sender.ToString())
                         + LoadBalancingClient.DescribeArguments(arguments) + (ran ? string.Empty : " (no such method on the object)"));
    }

    /// <summary>Builds an incoming instantiation (keys 0 prefab, 1 position, 4 view ids, 5 data, 6 time, 7 id) and creates it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static GameObject NetworkInstantiate(Hashtable networkEvent, Photon.Realtime.Player creator)
    {
        if (networkEvent == null || !(networkEvent[(byte)0] is string prefabName) || !(networkEvent[(byte)7] is int instantiationId))
            return null;
        InstantiateParameters parameters = new InstantiateParameters
        {
            prefabName = prefabName,
            position = networkEvent[(byte)1] is Vector3 position ? position : default,
            data = networkEvent[(byte)5] as object[],
            viewIDs = networkEvent[(byte)4] as int[] ?? new[] { instantiationId },
            creator = creator,
            timestamp = networkEvent[(byte)6] is int time ? time : ServerTimestamp,
        };
        return NetworkInstantiate(parameters, false, true);
    }

    /// <summary>Creates the object: named after the prefab, with a PhotonView carrying the id and the prefab's components (with
    /// their field values); as with PUN's pool, the object wakes (Awake) only once all of that is in place.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static GameObject NetworkInstantiate(InstantiateParameters parameters, bool roomObject, bool instantiateEvent)
    {
        GameObject prefab = parameters.prefabName == null ? null : Resources.Load<GameObject>(parameters.prefabName);
        if (prefab == null) return null;
        if (parameters.viewIDs == null || parameters.viewIDs.Length == 0)
            parameters.viewIDs = new[] { AllocateViewID(roomObject ? null : parameters.creator) };

        GameObject created = new GameObject(string.IsNullOrEmpty(prefab.name) ? parameters.prefabName : prefab.name);
        created.SetActive(false);
        created.transform.position = parameters.position;
        PhotonView view = created.AddComponent<PhotonView>();
        view.ViewID = parameters.viewIDs[0];
        Dictionary<Component, Component> copies = new Dictionary<Component, Component> { [prefab.transform] = created.transform };
        foreach (Component part in prefab.GetComponents<Component>())
            if (part is PhotonView) copies[part] = view;
            else if (!(part is Transform)) copies[part] = created.AddComponent(part.GetType());
        foreach (KeyValuePair<Component, Component> copy in copies)
            if (!(copy.Key is Transform) && !(copy.Key is PhotonView))
                CopyFields(copy.Key, copy.Value, prefab, created, copies);
        created.SetActive(true);

        // Our own instantiation goes to the others (an incoming one was already sent by its creator).
        if (!instantiateEvent)
            NetworkingClient.Record("Instantiate " + parameters.prefabName + " as view " + view.ViewID + " at " + LoadBalancingClient.Describe(parameters.position)
                                    + LoadBalancingClient.DescribeArguments(parameters.data));
        return created;
    }

    /// <summary>Destroys an instantiated object; with localOnly nothing is sent.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void RemoveInstantiatedGO(GameObject go, bool localOnly)
    {
        if (go == null) return;
        PhotonView view = go.GetComponent<PhotonView>();
        if (view != null)
        {
            if (!localOnly && InRoom)
                NetworkingClient.Record("RaiseEvent 204 to Others: " + LoadBalancingClient.Describe(new Hashtable { [(byte)0] = view.ViewID }));
            LocalCleanPhotonView(view);
        }
        UnityEngine.Object.Destroy(go);
    }

    /// <summary>Sends an RPC: to All it also runs here at once; to the local player it only runs here.</summary>
    internal static void RPC(PhotonView view, string methodName, RpcTarget target, Photon.Realtime.Player player, object[] parameters)
    {
        if (!InRoom || view == null) return;
        Hashtable rpcEvent = RpcEvent(view.ViewID, methodName, parameters);
        if (player != null && player.IsLocal)
        {
            ExecuteRpc(rpcEvent, LocalPlayer);
            return;
        }
        NetworkingClient.Record("RPC " + methodName + " on view " + view.ViewID + " to " + (player != null ? player.ToString() : target.ToString())
                                + LoadBalancingClient.DescribeArguments(parameters));
        if (player == null && target == RpcTarget.All) ExecuteRpc(rpcEvent, LocalPlayer);
    }

    /// <summary>An RPC as it travels: the index into RpcList replaces the name when the list has it.</summary>
    internal static Hashtable RpcEvent(int viewId, string methodName, object[] parameters)
    {
        Hashtable rpcEvent = new Hashtable { [(byte)0] = viewId, [(byte)2] = ServerTimestamp };
        int index = PhotonServerSettings.RpcList.IndexOf(methodName);
        if (index >= 0 && index <= byte.MaxValue) rpcEvent[(byte)5] = (byte)index;
        else rpcEvent[(byte)3] = methodName;
        if (parameters != null && parameters.Length > 0) rpcEvent[(byte)4] = parameters;
        return rpcEvent;
    }

    internal static void RegisterPhotonView(PhotonView view) => Views[view.ViewID] = view;

    /// <summary>The view is no longer live (only if the table still holds this very view under its id).</summary>
    internal static void LocalCleanPhotonView(PhotonView view)
    {
        if (Views.TryGetValue(view.ViewID, out PhotonView known) && ReferenceEquals(known, view)) Views.Remove(view.ViewID);
    }

    // The game's exception comes out as itself. Kept out of ExecuteRpc: Harmony cannot copy a method with an exception filter.
    private static void Invoke(MethodInfo method, MonoBehaviour behaviour, object[] arguments)
    {
        try
        {
            method.Invoke(behaviour, arguments);
        }
        catch (TargetInvocationException error) when (error.InnerException != null)
        {
            ExceptionDispatchInfo.Capture(error.InnerException).Throw();
        }
    }

    // An instance method of that name whose parameters take the arguments (in count and type).
    private static MethodInfo FindRpcMethod(Type type, string name, object[] arguments)
    {
        for (; type != null; type = type.BaseType)
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (method.Name != name) continue;
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length != arguments.Length) continue;
                bool fits = true;
                for (int i = 0; i < parameters.Length && fits; i++)
                    fits = arguments[i] == null ? !parameters[i].ParameterType.IsValueType : parameters[i].ParameterType.IsInstanceOfType(arguments[i]);
                if (fits) return method;
            }
        return null;
    }

    // What Unity's instantiation copies from the prefab: the values of the game's own fields, where a reference into the
    // prefab (its object or one of its components) becomes the same one in the copy.
    private static void CopyFields(Component from, Component to, GameObject prefab, GameObject created, Dictionary<Component, Component> copies)
    {
        for (Type type = from.GetType(); type != null && !(type.Namespace ?? string.Empty).StartsWith("UnityEngine"); type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (field.IsInitOnly) continue;
                object value = field.GetValue(from);
                if (value is Component part && copies.TryGetValue(part, out Component copy)) value = copy;
                else if (value is GameObject gameObject && ReferenceEquals(gameObject, prefab)) value = created;
                field.SetValue(to, value);
            }
    }
}
