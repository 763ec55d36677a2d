/*
 * Turns to face the hit normal, then plays either the player splash or the surface splash.
 */
using UnityEngine;

public class Decal_Splash : MonoBehaviour
{
    [SerializeField] private ParticleSystem _playerSplash;
    [SerializeField] private ParticleSystem _surfaceSplash;

    public void PlaySplash(Vector3 normal, bool isPlayer)
    {
        transform.forward = normal;
        (isPlayer ? _playerSplash : _surfaceSplash).Play();
    }
}
