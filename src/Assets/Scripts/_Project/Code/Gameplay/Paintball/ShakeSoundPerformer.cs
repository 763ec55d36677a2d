/*
 * Plays a random rattle clip when the held rigidbody's velocity changes sharply between physics
 * steps and balls remain. Init must come first, since FixedUpdate does nothing until a rigidbody
 * is set.
 */
using UnityEngine;

public class ShakeSoundPerformer : MonoBehaviour
{
    [SerializeField] private AudioSource _audioSource;
    [SerializeField] private AudioClip[] _clips;
    [SerializeField] private float _shakeThreshold = 2f;

    private IShakeable _shakeable;
    private Rigidbody _interactable;
    private Vector3 _lastVelocity;

    public void Init(IShakeable shakeable, Rigidbody interactable)
    {
        _shakeable = shakeable;
        _interactable = interactable;
        _lastVelocity = interactable.velocity;
    }

    public void ShakeBalls()
    {
        if (_shakeable.CurrentAmount > 0)
        {
            _audioSource.PlayOneShot(_clips[Random.Range(0, _clips.Length)]);
        }
    }

    private void FixedUpdate()
    {
        if (_interactable == null)
        {
            return;
        }

        // A change from (0,0,0) to (3,0,0) in one step has magnitude 3, above the default
        // threshold of 2.
        if ((_interactable.velocity - _lastVelocity).magnitude > _shakeThreshold)
        {
            ShakeBalls();
        }
        _lastVelocity = _interactable.velocity;
    }
}
