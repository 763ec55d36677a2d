/*
 * Static helpers: network state checks, a layer-mask test, and delayed actions. The network checks
 * fall back to offline values when there is no listening NetworkManager. The delayed actions run
 * as coroutines on one lazily created runner object.
 */
using System;
using System.Collections;
using Unity.Netcode;
using UnityEngine;

public static class Utils
{
    private static UtilsRunner _runner;

    public static bool IsOnline => NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening;
    public static bool IsOffline => !IsOnline;
    public static bool IsClient => IsOnline && NetworkManager.Singleton.IsClient;
    /// <summary>
    /// True when offline, so code that must skip server-only work also skips it without a network.
    /// </summary>
    public static bool IsNotServer => IsOffline || !NetworkManager.Singleton.IsServer;
    public static bool HasClients => IsOnline && NetworkManager.Singleton.ConnectedClients.Count > 0;
    public static ulong LocalPlayerId => IsOnline ? NetworkManager.Singleton.LocalClientId : 0;

    public static bool HasLayer(LayerMask mask, int layer)
    {
        // Layer 3, for example, tests the mask bit with value 8.
        return (mask.value & (1 << layer)) != 0;
    }

    public static WaitForSeconds WaitForSeconds(float seconds)
    {
        return new WaitForSeconds(seconds);
    }

    public static void WaitFrameAndPerform(Action action)
    {
        Runner().StartCoroutine(Perform(null, action));
    }

    public static void WaitAndPerform(float seconds, Action action, bool realtime)
    {
        Runner().StartCoroutine(Perform(realtime ? new WaitForSecondsRealtime(seconds) : WaitForSeconds(seconds), action));
    }

    private static IEnumerator Perform(object wait, Action action)
    {
        yield return wait;
        action();
    }

    /// <summary>
    /// Unity's == treats a destroyed runner as null, so a fresh runner object is created after the
    /// old one is destroyed.
    /// </summary>
    private static UtilsRunner Runner()
    {
        if (_runner == null)
        {
            _runner = new GameObject(nameof(Utils)).AddComponent<UtilsRunner>();
        }
        return _runner;
    }

    private class UtilsRunner : MonoBehaviour
    {
    }
}
