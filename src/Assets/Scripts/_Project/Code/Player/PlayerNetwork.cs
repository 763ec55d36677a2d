/*
 * Lets a player's networked object report a paintball hit to the server. The server checks that
 * the report comes from the object's owner, looks the target up among connected clients and makes
 * that target's Player handle the hit. PlayerModeInfo is set in the Inspector and read through a
 * property, and carries per-player options such as infinite ammo.
 */
using System;
using Unity.Netcode;
using UnityEngine;

[Serializable]
public struct PlayerModeInfo
{
    public bool InfiniteAmmo;
}

public class PlayerNetwork : NetworkBehaviour
{
    public PlayerModeInfo PlayerModeInfo => _playerModeInfo;

    [SerializeField] private PlayerModeInfo _playerModeInfo;

    private const string _logStart = "[PlayerNetwork]";

    public void ProcessHit(ulong shooterId, ulong targetId, ulong rtt, Vector3 shootPos, Vector3 hitPos)
    {
        ProcessHitServerRpc(shooterId, targetId, rtt, shootPos, hitPos);
    }

    [ServerRpc]
    private void ProcessHitServerRpc(ulong shooterId, ulong targetId, ulong rtt, Vector3 shootPos, Vector3 hitPos)
    {
        // Drops reports whose shooterId is not this object's owner, so a client can only report
        // hits made by itself.
        if (shooterId != OwnerClientId)
        {
            return;
        }

        if (!NetworkManager.Singleton.ConnectedClients.TryGetValue(targetId, out var target))
        {
            Logger.Log($"{_logStart} Target {targetId} is not connected");
            return;
        }

        Logger.Log($"{_logStart} Player {shooterId} hit player {targetId}; Shoot pos: {shootPos}; Hit pos: {hitPos}; Rtt: {rtt}");
        // The round-trip time is only logged; the target replays the hit from the reported shoot
        // and hit positions.
        target.PlayerObject.GetComponent<Player>().HandleLocalHit(shootPos, hitPos, false);
    }
}
