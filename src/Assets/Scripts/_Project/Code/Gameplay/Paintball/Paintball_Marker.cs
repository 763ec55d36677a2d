/*
 * Fires paintballs. Start hands this marker to its loader. When both barrel and loader allow it,
 * Shoot clones the prefab at the muzzle, initializes it with ownership and the loader's skins, and
 * launches it. It then plays the barrel effects and raises ShotHappened.
 */
using UnityEngine;
using UnityEngine.Events;

public class Paintball_Marker : MonoBehaviour
{
    public MarkerStats Stats => _stats;
    public Player Owner => _owner;
    public Rigidbody Interactable => _interactable;

    [SerializeField] private MarkerStats _stats;
    [SerializeField] private Player _owner;
    [SerializeField] private Rigidbody _interactable;
    [SerializeField] private Paintball_Barrel _barrel;
    [SerializeField] private Paintball_Loader _loader;
    [SerializeField] private Paintball _paintballPrefab;

    public event UnityAction ShotHappened;

    private void Start()
    {
        _loader.Init(this);
    }

    public void Shoot()
    {
        // Because || short-circuits, the loader is asked only after the barrel allows a shot.
        if (!_barrel.CanShoot || !_loader.CanShoot())
        {
            return;
        }

        var muzzle = _barrel.Muzzle;
        var ball = Instantiate(_paintballPrefab);
        ball.transform.position = muzzle.position;
        ball.transform.forward = muzzle.forward;
        // The first argument is whether the owner is the local player; the loader's current shell
        // and paint skins color the ball.
        ball.Init(_owner.OwnerClientId == Utils.LocalPlayerId, _owner, _loader.NetworkShellSkin, _loader.NetworkPaintSkin);
        ball.InitShootPos(muzzle.position);
        // The velocity points along the muzzle; with ShotSpeed 50 the ball leaves at 50 units per
        // second.
        ball.Rigidbody.velocity = muzzle.forward * _stats.ShotSpeed;
        ball.BeingShot(true);

        _barrel.Particles.Play();
        _barrel.PlayAudio();
        ShotHappened?.Invoke();
    }
}
