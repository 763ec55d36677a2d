/*
 * A networked paintball hopper that keeps the ammo count for a marker. On local non-server
 * instances, Init subscribes to the marker's shot event, and each shot lowers CurrentAmount.
 * FillBall triggers add ammo while the lid is open or FastLoader is set, and Fill refills it
 * completely. Every change to CurrentAmount refreshes the visible balls and the count text. Nearby
 * local pods open the lid. Tipping an open, non-empty loader dumps its balls as a particle burst,
 * which a server RPC and a client RPC repeat on other clients. Skin IDs travel in owner-written
 * network variables and become skins on remote copies.
 */
using System;
using System.Collections.Generic;
using TMPro;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

public class Paintball_Loader : NetworkBehaviour, IShakeable
{
    public bool FastLoader;
    public int Capacity => _capacity;
    public GameObject balls;
    public ParticleSystem ballsParticles;
    public ParticleSystem NetworkBallsParticles;
    
    public Animator animator;
    public Rigidbody rb;
    public GameObject Visuals;
    public TMP_Text ballsCount;

    public AudioSource audioSource;
    public ShakeSoundPerformer _shakesoundperf;
    public AudioClip[] drain;
    public AudioClip[] popOpen;

    [Range(0, 5)] public float networkSpawnDelay;

    private const string _logStart = "[Paintball_Loader]";

    private const string _fillBallLayer = "Loader";
    private const string _podLayer = "Pod";

    private int _capacity;

    private Paintball_Marker _marker;
    
    /// <summary>
    /// Only the owner can write these IDs, and every peer can read them.
    /// </summary>
    private readonly NetworkVariable<FixedString32Bytes> NetworkShellSkinId = new NetworkVariable<FixedString32Bytes>(string.Empty, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    private readonly NetworkVariable<FixedString32Bytes> NetworkPaintSkinId = new NetworkVariable<FixedString32Bytes>(string.Empty, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);

    private readonly List<Paintball_Pod> _closePods = new List<Paintball_Pod>();

    private bool lidOpen;
    private bool ballsActive;
    private int currentAmount;

    private ParticleSystem requiredBallsParticles;

    /// <summary>
    /// Offline every loader is local. Online, only the owner's copy is.
    /// </summary>
    private bool LocalPlayerLoader => Utils.IsOffline || (Utils.IsOnline && NetworkObject.IsOwner);

    private ColorSkinItem _networkShellSkin;
    private ColorSkinItem _networkPaintSkin;

    /// <summary>
    /// Assigning the same value returns early. Animator updates are done by the callers.
    /// </summary>
    private bool LidOpenValue
    {
        get => lidOpen;
        set
        {
            if (lidOpen == value)
            {
                return;
            }
            lidOpen = value;
        }
    }

    
    /// <summary>
    /// The setter runs OnCurrentAmountChanged on every assignment, even an unchanged one, and does
    /// no clamping. At 195 of 200, a fill of 10 gives 205, because OnFillBallEnter only checks that
    /// the amount is below capacity before adding.
    /// </summary>
    public int CurrentAmount
    {
        get => currentAmount;
        set
        {
            currentAmount = value;
            OnCurrentAmountChanged();
        }
    }

    public ColorSkinItem NetworkShellSkin => _networkShellSkin;
    public ColorSkinItem NetworkPaintSkin => _networkPaintSkin;


    /// <summary>
    /// Capacity is set on every copy, but the rest runs only on the local loader. The handler is
    /// removed before it is added, so calling Init again does not double it. Offline, the particle
    /// system is chosen here; online, NetworkSpawn chooses it.
    /// </summary>
    public void Init(Paintball_Marker marker)
    {
        _capacity = marker.Stats.LoaderCapacity;
        if (!LocalPlayerLoader)
        {
            return;
        }

        _marker = marker;
        if (Utils.IsOffline)
        {
            requiredBallsParticles = ballsParticles;
        }

        if (Utils.IsNotServer)
        {
            _marker.ShotHappened -= OnShotHappened;
            _marker.ShotHappened += OnShotHappened;
        }

        if (Utils.IsNotServer)
        {
            _shakesoundperf.Init(this, _marker.Interactable);
        }

        ballsCount.gameObject.SetActive(LocalPlayerLoader);
        OnCurrentAmountChanged();
    }

    public void ApplyShellSkinOffline(ColorSkinItem skin)
    {
        if (Utils.IsOnline)
        {
            return;
        }

        ApplyShellSkin(skin);
    }

    /// <summary>
    /// Each ID is written only when it differs. The handler is then called directly, because the
    /// owner's copy never subscribes to OnValueChanged; NetworkSpawn subscribes only for remote
    /// copies.
    /// </summary>
    private void ApplyPaintballSkins(ColorSkinItem shellSkin, ColorSkinItem paintSkin)
    {
        if (Utils.IsOffline)
        {
            return;
        }

        if (shellSkin != null)
        {
            if (NetworkShellSkinId.Value.ToString() != shellSkin.AssetID)
            {
                NetworkShellSkinId.Value = shellSkin.AssetID;
                OnNetworkShellIdChanged(string.Empty, shellSkin.AssetID);
            }
        }

        if (paintSkin != null)
        {
            if (NetworkPaintSkinId.Value.ToString() != paintSkin.AssetID)
            {
                NetworkPaintSkinId.Value = paintSkin.AssetID;
                OnNetworkPaintIdChanged(string.Empty, paintSkin.AssetID);
            }
        }
    }

    private void ApplyShellSkin(ColorSkinItem skin)
    {
        if (skin == null)
        {
            return;
        }

        Logger.Log($"{_logStart} [Player {OwnerClientId}] Applying shell skin {skin.name}");

        var colorID = Shader.PropertyToID("_BaseColor");

        var mpb = new MaterialPropertyBlock();
        mpb.SetColor(colorID, skin.Color);

        // The shell color goes to the ball mesh and to both particle renderers, so whichever one
        // is active matches.
        balls.GetComponent<Renderer>().SetPropertyBlock(mpb);
        
        NetworkBallsParticles.GetComponent<Renderer>().SetPropertyBlock(mpb);
        ballsParticles.GetComponent<Renderer>().SetPropertyBlock(mpb);
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!LocalPlayerLoader)
        {
            return;
        }

        // Layers are compared through a name lookup. Any other layer is ignored.
        if (other.gameObject.layer == LayerMask.NameToLayer(_fillBallLayer))
        {
            OnFillBallEnter(other);
        }
        else if (other.gameObject.layer == LayerMask.NameToLayer(_podLayer))
        {
            OnPodEnter(other);
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if (!LocalPlayerLoader)
        {
            return;
        }

        if (other.gameObject.layer == LayerMask.NameToLayer(_podLayer))
        {
            OnPodExit(other);
        }
    }

    /// <summary>
    /// The ball's skins apply even with the lid closed. Ammo is added only if the lid is open or
    /// FastLoader is set, and the amount is below capacity. The entering object is destroyed in
    /// every case, even without a FillBall component.
    /// </summary>
    private void OnFillBallEnter(Collider other)
    {
        if (other.gameObject.TryGetComponent(out FillBall ball))
        {
            ApplyPaintballSkins(ball.ShellSkin, ball.PaintSkin);
            if (LidOpenValue || FastLoader)
            {
                if (CurrentAmount < _capacity)
                {
                    CurrentAmount += ball.FillAmount;
                }
            }
        }
        Destroy(other.gameObject);
    }

    /// <summary>
    /// FastLoader loaders and pods that are not local are ignored. The list allows duplicates, so
    /// each entering collider of the same pod adds one entry.
    /// </summary>
    private void OnPodEnter(Collider other)
    {
        if (FastLoader)
        {
            return;
        }
        if (other.transform.root.TryGetComponent(out Paintball_Pod pod))
        {
            if (!pod.IsLocal)
            {
                return;
            }
            _closePods.Add(pod);
            if (!LidOpenValue)
            {
                OpenLid(true);
            }
        }
    }

    private void OnPodExit(Collider other)
    {
        if (FastLoader)
        {
            return;
        }
        if (other.transform.root.TryGetComponent(out Paintball_Pod pod))
        {
            if (!pod.IsLocal)
            {
                return;
            }
            _closePods.Remove(pod);
            if (LidOpenValue)
            {
                // Closing waits one frame, and happens only if the lid is still open and no
                // tracked pod remains. A pod that re-enters within that frame keeps the lid open.
                Utils.WaitFrameAndPerform(() => { if (LidOpenValue && _closePods.Count == 0) CloseLid(true); });
            }
        }
    }

    private void OnCurrentAmountChanged()
    {
        if (!LocalPlayerLoader)
        {
            return;
        }
        // The ball mesh shows only at 6 or more balls.
        UpdateBallsState(CurrentAmount > 5);
        if (ballsCount.gameObject.activeInHierarchy)
        {
            ballsCount.text = CurrentAmount.ToString();
        }
    }

    /// <summary>
    /// Both vectors have unit length, so the divisor is 1 and this is the angle from world up.
    /// Above 100 degrees means tilted 10 degrees past horizontal.
    /// </summary>
    private bool IsTurnedOver()
    {
        Vector3 from = transform.up;
        Vector3 to = Vector3.up;
        float dot = Vector3.Dot(from, to);
        float scalarMul = to.magnitude * from.magnitude;
        float angle = Mathf.Acos(dot / scalarMul) * Mathf.Rad2Deg;
        return angle > 100f;
    }

    public void OpenLid(bool needFeedback)
    {
        LidOpenValue = true;
        if (needFeedback)
        {
            animator.SetBool("LidOpen", LidOpenValue);
            PopOpenSound();
        }
    }

    public void CloseLid(bool needFeedback)
    {
        LidOpenValue = false;
        if (needFeedback)
        {
            animator.SetBool("LidOpen", LidOpenValue);
        }
    }

    void FixedUpdate()
    {
        // ParticleRain sets the amount to 0, so the dump fires once per emptying and not on every
        // step.
        if (CurrentAmount > 0 && LidOpenValue && IsTurnedOver())
        {
            ParticleRain(true);
            if (Utils.IsOnline && this.IsOwner)
            {
                TriggerParticleRainServerRpc();
            }
        }

        // Remote client copies read lid and balls state from animator parameters instead of from
        // local input.
        if (Utils.IsClient && !this.IsOwner)
        {
            NetworkAnimate();
        }
    }

    /// <summary>
    /// The burst repeats CurrentAmount / 10 times, with integer division, so 57 balls gives 5
    /// cycles. Remote copies do not track the count and use capacity / 10. Stop then Play restarts
    /// the system even if it is still playing.
    /// </summary>
    private void ParticleRain(bool local)
    {
        var em = requiredBallsParticles.emission;
        var burst = em.GetBurst(0);
        if (local)
        {
            burst.cycleCount = CurrentAmount / 10;
        }
        else
        {
            burst.cycleCount = _capacity / 10;
        }
        em.SetBurst(0, burst);
        requiredBallsParticles.Stop();
        requiredBallsParticles.Play();

        // On remote copies this assignment refreshes nothing, because OnCurrentAmountChanged
        // returns early there.
        CurrentAmount = 0;

        DrainSound();

        if (local)
        {
            UpdateBallsState(false);
        }
    }

    private void NetworkAnimate()
    {
        LidOpenValue = animator.GetBool("LidOpen");
        ballsActive = animator.GetBool("BallsActive");
        balls.SetActive(ballsActive);
    }

    /// <summary>
    /// Netcode ServerRpcs require ownership by default. The server relays only when it has
    /// connected clients.
    /// </summary>
    [ServerRpc]
    private void TriggerParticleRainServerRpc()
    {
        if (Utils.HasClients)
        {
            TriggerParticleRainClientRpc();
        }
    }


    [ClientRpc]
    private void TriggerParticleRainClientRpc()
    {
        // The owner already played the dump locally in FixedUpdate, so only other copies play it
        // here.
        if (!IsOwner)
        {
            ParticleRain(false);
        }
    }

    /// <summary>
    /// The server skips this. Clients wait networkSpawnDelay plus 1 second before choosing
    /// particles and skins.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        if (IsServer)
        {
            return;
        }

        Utils.WaitAndPerform(networkSpawnDelay + 1, NetworkSpawn, false);
    }

    private void NetworkSpawn()
    {
        // Remote copies switch to the network particles, subscribe to skin changes, and apply any
        // IDs already set. The local copy keeps the local particles.
        if (OwnerClientId != Utils.LocalPlayerId)
        {
            NetworkBallsParticles.gameObject.SetActive(true);
            ballsParticles.gameObject.SetActive(false);
            requiredBallsParticles = NetworkBallsParticles;
            NetworkShellSkinId.OnValueChanged += OnNetworkShellIdChanged;
            NetworkPaintSkinId.OnValueChanged += OnNetworkPaintIdChanged;
            if (!NetworkShellSkinId.Value.IsEmpty)
            {
                OnNetworkShellIdChanged(string.Empty, NetworkShellSkinId.Value);
            }

            if (!NetworkPaintSkinId.Value.IsEmpty)
            {
                OnNetworkPaintIdChanged(string.Empty, NetworkPaintSkinId.Value);
            }
        }
        else
        {
            NetworkBallsParticles.gameObject.SetActive(false);
            ballsParticles.gameObject.SetActive(true);
            requiredBallsParticles = ballsParticles;
        }
    }

    public override void OnDestroy()
    {
        if (_marker != null)
        {
            _marker.ShotHappened -= OnShotHappened;
        }

        NetworkShellSkinId.OnValueChanged -= OnNetworkShellIdChanged;
        NetworkPaintSkinId.OnValueChanged -= OnNetworkPaintIdChanged;
        base.OnDestroy();
    }

    /// <summary>
    /// Online infinite-ammo mode always allows shooting. Offline the marker is never consulted,
    /// because IsOnline short-circuits the check.
    /// </summary>
    public bool CanShoot()
    {
        if (Utils.IsOnline && _marker.Owner != null && _marker.Owner.Network.PlayerModeInfo.InfiniteAmmo)
        {
            return true;
        }
        return CurrentAmount > 0;
    }

    public void Fill()
    {
        Logger.Log($"{_logStart} Balls amount before reload: {CurrentAmount}");
        CurrentAmount = _capacity;
        UpdateBallsState(true);
        Logger.Log($"{_logStart} Balls amount after reload: {CurrentAmount}");
    }

    /// <summary>
    /// The decrement is clamped at zero. At 0 the amount is reassigned to 0, which still triggers a
    /// refresh.
    /// </summary>
    private void OnShotHappened()
    {
        _shakesoundperf.ShakeBalls();
        if (CurrentAmount - 1 < 0)
        {
            CurrentAmount = 0;
            return;
        }
        CurrentAmount--;
    }

    /// <summary>
    /// Toggles the lid, always updates the animator, and plays the pop sound only when opening.
    /// </summary>
    public void LidState()
    {
        LidOpenValue = !LidOpenValue;
        animator.SetBool("LidOpen", LidOpenValue);
        if (LidOpenValue)
        {
            PopOpenSound();
        }
    }

    /// <summary>
    /// The integer Range excludes Length, so any clip can be picked. Null entries play nothing.
    /// </summary>
    private void PopOpenSound()
    {
        audioSource.clip = popOpen[UnityEngine.Random.Range(0, popOpen.Length)];

        if (audioSource.clip != null)
        {
            audioSource.PlayOneShot(audioSource.clip);
        }
    }

    private void DrainSound()
    {
        audioSource.clip = drain[UnityEngine.Random.Range(0, drain.Length)];

        if (audioSource.clip != null)
        {
            audioSource.PlayOneShot(audioSource.clip);
        }
    }

    private void UpdateBallsState(bool active)
    {
        ballsActive = active;
        balls.SetActive(active);
        animator.SetBool("BallsActive", ballsActive);
    }

    /// <summary>
    /// Unknown IDs are ignored. The shell skin is stored and applied to the renderers.
    /// </summary>
    private void OnNetworkShellIdChanged(FixedString32Bytes prev, FixedString32Bytes cur)
    {
        Logger.Log($"{_logStart} [Player {OwnerClientId}] {nameof(NetworkShellSkinId)} changed to {cur}");
        if (Skins.Instance.AllSkins.TryGetSkinByID(cur.ToString(), out var skin))
        {
            _networkShellSkin = (ColorSkinItem)skin;
            ApplyShellSkin(_networkShellSkin);
        }
    }

    /// <summary>
    /// The paint skin is only stored and exposed through NetworkPaintSkin; no renderer changes
    /// here.
    /// </summary>
    private void OnNetworkPaintIdChanged(FixedString32Bytes prev, FixedString32Bytes cur)
    {
        Logger.Log($"{_logStart} [Player {OwnerClientId}] {nameof(NetworkPaintSkinId)} changed to {cur}");
        if (Skins.Instance.AllSkins.TryGetSkinByID(cur.ToString(), out var skin))
        {
            _networkPaintSkin = (ColorSkinItem)skin;
        }
    }
}
