/*
 * A rigidbody projectile that Init sets up with its owner, colors and hit event, and that
 * BeingShot arms. Each physics step it stretches its mesh along its velocity. On contact it turns
 * the hit angle into a rebound chance and ignores other paintballs. On a player it either bounces
 * or reports the hit: online through the owner's network ProcessHit, offline through the target's
 * HandleLocalHit. HandleHit then freezes the ball and plays splash, decal and paint effects, or
 * disables its collider and slows it. Two Destroy timers remove the object: a maximum lifetime
 * started on shot, and a shorter one after any collision.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(Rigidbody))]
public class Paintball : MonoBehaviour
{
    public Collider Collider => col;
    public Rigidbody Rigidbody => rb;
    public Color PaintColor => _paintColor;

    [SerializeField] private CollisionPainter painter;
    [SerializeField] private ParticleSystem decal;
    [SerializeField] private LayerMask spawnDecalMask;
    [SerializeField] private AudioSource source;

    /// <summary>
    /// Percent chance, 0 to 100, scaled by the hit-angle curve result before it is rolled against.
    /// </summary>
    [SerializeField][SnapRange(0f, 100f, 1f)] private int reboundChance;
    [SerializeField] private AnimationCurve _hitAngleResponceCurve;
    /// <summary>
    /// Fraction of velocity kept after a rebound, so 0.4 keeps 40% of the speed.
    /// </summary>
    [SerializeField][SnapRange(0f, 1f, 0.05f)] private float hitVelocityAbsorbtion;

    public AudioClip[] whistle;

    [SerializeField] private Rigidbody rb;
    [SerializeField] private Collider col;

    [SerializeField] private MeshRenderer _renderer;
    [SerializeField] private float stretchScale;

    [SerializeField] private Decal_Splash Splash;
    [SerializeField] private float _collisionLifetime;
    [SerializeField] private float _maxLifetime;

    [SerializeField] private ColorSkinItem _defaultPaintSkin;

    private const string _logStart = "[Paintball]";

    private bool isShot;

    private bool _localPlayerBall;
    private Player _owner;
    
    private Vector3 _shootPos;

    private bool _collisionEntered;

    private Color _paintColor;
    /// <summary>
    /// Minimum distance in units from the shot position before a local ball may bounce off a
    /// player.
    /// </summary>
    [SerializeField] private float bounceDistance = 20;

    [SerializeField][SnapRange(0f, 100f, 1f)] private int bounceChance = 25;

    [SerializeField] private List<Renderer> _paintRenderers = new List<Renderer>();


    public event UnityAction<Vector3> PlayerShot;


    /// <summary>
    /// The default paint color is set first so that ApplySkins can override it. The owner receives
    /// this collider through IgnoreCollider. Only a local ball with an owner subscribes the owner
    /// to PlayerShot.
    /// </summary>
    public void Init(bool localPlayerBall, Player owner, ColorSkinItem skin, ColorSkinItem paintSkin)
    {
        _paintColor = _defaultPaintSkin.Color;
        _localPlayerBall = localPlayerBall;
        _owner = owner;

        if (_owner != null)
        {
            _owner.IgnoreCollider(col);
        }

        if (_localPlayerBall && _owner != null)
        {
            PlayerShot += _owner.OnPlayerShotHappened;
        }

        ApplySkins(skin, paintSkin);
    }

    public void InitShootPos(Vector3 shootPos)
    {
        _shootPos = shootPos;
    }

    /// <summary>
    /// Unsubscribes whenever an owner exists, local or not; removing a handler that was never added
    /// leaves a C# event unchanged.
    /// </summary>
    private void OnDisable()
    {
        if (_owner != null)
        {
            PlayerShot -= _owner.OnPlayerShotHappened;
        }
    }

    private void Start()
    {
        rb.isKinematic = false;
    }

    void FixedUpdate()
    {
        // Below 3 units per second the mesh goes back to unit scale and its facing is left alone.
        // Above that, with velocity 20 and stretchScale 0.05, the z scale becomes 1.
        if (rb.velocity.magnitude > 3)
        {
            _renderer.transform.forward = rb.velocity;
            _renderer.transform.localScale = new Vector3(1, 1, rb.velocity.magnitude * stretchScale);
        }
        else
        {
            _renderer.transform.localScale = Vector3.one;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (isShot)
        {
            // Vector3.Angle gives 0 to 180 degrees, so this is 0 to 2. A grazing hit gives about
            // 1, and a head-on hit into a surface whose normal faces the ball gives about 2.
            var hitAngle = Vector3.Angle(rb.velocity, collision.contacts[0].normal) / 90f;
            hitAngle = _hitAngleResponceCurve.Evaluate(hitAngle);

            // The integer Range excludes 101, so the roll is 1 to 100. With reboundChance 40 and a
            // curve value of 0.5, a roll of 20 or less rebounds, which is a 20% chance.
            var rebound = UnityEngine.Random.Range(1, 101) <= reboundChance * hitAngle;

            // Returning here also skips the collision lifetime timer below, so ball-to-ball
            // contacts never start it.
            if (collision.gameObject.TryGetComponent(out Paintball ball))
            {
                Physics.IgnoreCollision(col, ball.Collider);
                return;
            }

            if (collision.transform.root.CompareTag("Player"))
            {
                var hitPos = collision.GetContact(0).point;
                var bounced = false;
                if (_localPlayerBall)
                {
                    // A bounce needs a local ball, a distance of at least bounceDistance, and then
                    // a bounceChance roll. A bounce forces rebound, so no hit is reported and
                    // HandleHit takes its rebound branch.
                    var distance = Vector3.Distance(_shootPos, hitPos);
                    if (distance >= bounceDistance)
                    {
                        Logger.Log($"{_logStart} Bounce distance reached - {distance}");
                        if (Random.Range(1, 101) <= bounceChance)
                        {
                            Logger.Log($"{_logStart} Should bounce!");
                            bounced = true;
                            rebound = true;
                        }
                    }
                }

                if (!bounced)
                {
                    var playerParent = collision.transform.root.GetComponent<Player>();
                    // PlayerShot fires when the root has no Player component, or whenever the game
                    // is offline.
                    if (playerParent == null || Utils.IsOffline)
                    {
                        PlayerShot?.Invoke(hitPos);
                    }

                    if (playerParent != null)
                    {
                        if (_localPlayerBall)
                        {
                            if (Utils.IsOnline)
                            {
                                ulong curRtt = Unity.Netcode.NetworkManager.Singleton.NetworkConfig.NetworkTransport.GetCurrentRtt(Unity.Netcode.NetworkManager.ServerClientId);
                                // Half the round trip to the server is sent as a one-way latency.
                                // Integer division truncates it, so 45 becomes 22.
                                curRtt = curRtt / 2;

                                Logger.Log($"{_logStart} Hit player {playerParent.OwnerClientId}; Hitbox name: {collision.collider.gameObject.name}; Hit pos: {hitPos}; Rtt: {curRtt}");
                                Logger.Log($"{_logStart} Calling ProcessHit!");
                                _owner.Network.ProcessHit(_owner.OwnerClientId, playerParent.OwnerClientId, curRtt, _shootPos, hitPos);
                            }
                        }
                        else if (Utils.IsOffline)
                        {
                            playerParent.HandleLocalHit(_shootPos, hitPos, true);
                        }
                    }
                }

                HandleHit(true, collision, rebound);
            }
            else
            {
                HandleHit(false, collision, rebound);
            }
        }

        // This runs even before the ball is shot. Each collision starts another timer, and the
        // first one to finish destroys the object.
        if (gameObject.activeSelf)
        {
            _collisionEntered = true;
            StartCoroutine(Destroy(_collisionLifetime, true));
        }
    }

    /// <summary>
    /// Without a rebound the ball stops, hides and plays its effects. A player hit plays only the
    /// splash. A surface hit moves the ball to the contact point, 0.02 units out along the normal,
    /// then plays the decal (only for layers in spawnDecalMask), the splash and the painter. With a
    /// rebound, only the collider is disabled and the velocity scaled.
    /// </summary>
    private void HandleHit(bool isPlayer, Collision collision, bool rebound)
    {
        if (!rebound)
        {
            col.enabled = false;
            rb.isKinematic = true;

            _renderer.enabled = false;

            if (isPlayer)
            {
                Splash.PlaySplash(collision.GetContact(0).normal, true);
            }
            else
            {
                // Forward is set before the position so that the offset pushes along the surface
                // normal.
                transform.forward = collision.contacts[0].normal;
                transform.position = collision.contacts[0].point;
                transform.position += transform.forward * 0.02f;

                if (Utils.HasLayer(spawnDecalMask, collision.gameObject.layer))
                {
                    decal.Play();
                }
                Splash.PlaySplash(collision.GetContact(0).normal, false);
                painter.Paint(collision);
            }
        }
        else
        {
            col.enabled = false;
            rb.velocity *= hitVelocityAbsorbtion;
        }
    }

    /// <summary>
    /// The maximum-lifetime run exits if a collision has already happened, leaving the collision
    /// timer to destroy the object. StopAllCoroutines cancels any other pending timer.
    /// </summary>
    private IEnumerator Destroy(float waitTime, bool triggeredByCollision)
    {
        yield return Utils.WaitForSeconds(waitTime);

        if (!triggeredByCollision && _collisionEntered)
        {
            yield break;
        }
        
        StopAllCoroutines();
        Destroy(gameObject);
    }

    /// <summary>
    /// Hits are only processed while isShot is true. Each call with true starts another
    /// maximum-lifetime timer.
    /// </summary>
    public void BeingShot(bool state)
    {
        isShot = state;
        if (isShot)
        {
            StartCoroutine(Destroy(_maxLifetime, false));
        }
    }

    public void OnDestroy()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// If both skins are null, the default paint color stays. One property block is reused: it
    /// carries the shell color to the main renderer, then is overwritten with the paint color for
    /// every paint renderer.
    /// </summary>
    private void ApplySkins(ColorSkinItem skin, ColorSkinItem paintSkin)
    {
        if (skin == null && paintSkin == null)
        {
            return;
        }
        var colorID = Shader.PropertyToID("_BaseColor");

        var mpb = new MaterialPropertyBlock();

        if (skin != null)
        {
            mpb.SetColor(colorID, skin.Color);
            _renderer.SetPropertyBlock(mpb);
        }

        if (paintSkin != null)
        {
            _paintColor = paintSkin.Color;
            mpb.SetColor(colorID, paintSkin.Color);
            for (int i = 0; i < _paintRenderers.Count; i++)
            {
                _paintRenderers[i].SetPropertyBlock(mpb);
            }
        }
    }
}
