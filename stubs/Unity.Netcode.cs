// A plain stand-in for Netcode for GameObjects, not the real one: nothing is replicated.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode;

public class NetworkManager
{
    public const ulong ServerClientId = 0;

    public static NetworkManager Singleton { get; set; }

    public bool IsListening;
    public bool IsServer;
    public bool IsClient;
    public ulong LocalClientId;
    public readonly Dictionary<ulong, NetworkClient> ConnectedClients = new();
    public readonly NetworkConfig NetworkConfig = new();
}

public class NetworkClient
{
    public NetworkObject PlayerObject;
}

public class NetworkConfig
{
    public readonly NetworkTransport NetworkTransport = new();
}

public class NetworkTransport
{
    public ulong Rtt;

    /// <summary>
    /// Ignores clientId and returns the settable Rtt field; the real transport measures round-trip
    /// time per client.
    /// </summary>
    public ulong GetCurrentRtt(ulong clientId) => Rtt;
}

public class NetworkObject : MonoBehaviour
{
    public ulong OwnerClientId;
    public bool IsOwner => OwnerClientId == NetworkManager.Singleton?.LocalClientId;
}

public class NetworkBehaviour : MonoBehaviour
{
    public NetworkObject NetworkObject => transform.root.GetComponent<NetworkObject>();
    public bool IsOwner => NetworkObject.IsOwner;
    public bool IsServer => NetworkManager.Singleton?.IsServer == true;
    public ulong OwnerClientId => NetworkObject.OwnerClientId;

    public virtual void OnNetworkSpawn()
    {
    }

    public virtual void OnDestroy()
    {
    }
}

public class NetworkVariable<T>
{
    public delegate void OnValueChangedDelegate(T previousValue, T newValue);

    public OnValueChangedDelegate OnValueChanged;
    private T value;

    public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = default, NetworkVariableWritePermission writePerm = default) =>
        this.value = value;

    public T Value
    {
        get => value;
        // Raises OnValueChanged on every assignment, even of an equal value; the real
        // NetworkVariable skips equal values.
        set
        {
            var previous = this.value;
            this.value = value;
            OnValueChanged?.Invoke(previous, value);
        }
    }
}

public enum NetworkVariableReadPermission { Everyone }

public enum NetworkVariableWritePermission { Owner }

public class ServerRpcAttribute : Attribute
{
}

public class ClientRpcAttribute : Attribute
{
}
