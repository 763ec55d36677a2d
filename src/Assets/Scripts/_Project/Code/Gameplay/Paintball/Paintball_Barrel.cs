/*
 * Tracks whether the muzzle is clear to fire and plays a random shot clip. While the barrel's
 * trigger overlaps a collider on the environment mask, CanShoot is false. Leaving such a collider
 * sets it back to true, and UpdateCanShootState overrides it directly.
 */
using UnityEngine;

public class Paintball_Barrel : MonoBehaviour
{
    public Transform Muzzle => _muzzle;
    public ParticleSystem Particles => _particles;
    public bool CanShoot => _canShoot;

    [SerializeField] private Transform _muzzle;
    [SerializeField] private ParticleSystem _particles;
    [SerializeField] private LayerMask _environment;
    [SerializeField] private AudioSource _audioSource;
    [SerializeField] private AudioClip[] _clips;

    private bool _canShoot = true;

    public void PlayAudio()
    {
        _audioSource.clip = _clips[UnityEngine.Random.Range(0, _clips.Length)];
        _audioSource.PlayOneShot(_audioSource.clip);
    }

    private void OnTriggerStay(Collider other)
    {
        if (Utils.HasLayer(_environment, other.gameObject.layer))
        {
            _canShoot = false;
        }
    }

    /// <summary>
    /// OnTriggerStay runs every physics step, so if another environment collider still overlaps,
    /// the flag drops back to false on the next step.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        if (Utils.HasLayer(_environment, other.gameObject.layer))
        {
            _canShoot = true;
        }
    }

    public void UpdateCanShootState(bool state)
    {
        _canShoot = state;
    }
}
