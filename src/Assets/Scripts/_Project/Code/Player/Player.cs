/*
 * Holds a networked player's hit flag and audio feedback. It can stop its own colliders from
 * colliding with a given collider. It logs and plays a confirm sound when it hits someone, and it
 * marks itself hit, logging and optionally playing a got-hit sound.
 */
using Unity.Netcode;
using UnityEngine;

public class Player : NetworkBehaviour
{
    public PlayerNetwork Network => _network;
    public bool IsHit => _isHit;

    [SerializeField] private PlayerNetwork _network;
    [SerializeField] private AudioSource _audioSource;
    [SerializeField] private AudioClip _hitConfirmClip;
    [SerializeField] private AudioClip _gotHitClip;

    private const string _logStart = "[Player]";

    private bool _isHit;

    public void IgnoreCollider(Collider col)
    {
        foreach (var own in GetComponentsInChildren<Collider>())
        {
            Physics.IgnoreCollision(own, col);
        }
    }

    public void OnPlayerShotHappened(Vector3 hitPos)
    {
        Logger.Log($"{_logStart} [Player {OwnerClientId}] Shot a player at {hitPos}");
        _audioSource.PlayOneShot(_hitConfirmClip);
    }

    public void HandleLocalHit(Vector3 shootPos, Vector3 hitPos, bool playFeedback)
    {
        // Nothing in this class clears the flag once it is set.
        _isHit = true;
        Logger.Log($"{_logStart} [Player {OwnerClientId}] Hit; Shoot pos: {shootPos}; Hit pos: {hitPos}");
        if (playFeedback)
        {
            _audioSource.PlayOneShot(_gotHitClip);
        }
    }
}
