/*
 * Builds a small scene in code for driving the paintball gameplay: wall and pod colliders, a skin
 * catalog, an inactive paintball prefab and two rigs, local player and bot. Private fields are
 * wired by name through Set. The constructor leaves networking off, and Online installs a network
 * manager whose clients 0 and 1 map to the two players. Static helpers fire markers, deliver
 * collision and trigger messages, step time and read back the last sound or a renderer's color.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using Unity.Netcode;
using UnityEngine;

public record Rig(Player Player, Paintball_Marker Marker, Paintball_Barrel Barrel, Paintball_Loader Loader);

public class Scene
{
    /// <summary>
    /// new(r, g, b) makes DefaultPaint white, Shell red and Paint blue; each id becomes both the
    /// asset ID and the object name.
    /// </summary>
    public readonly ColorSkinItem DefaultPaint = Skin("paint_default", new(1, 1, 1));
    public readonly ColorSkinItem Shell = Skin("shell_red", new(1, 0, 0));
    public readonly ColorSkinItem Paint = Skin("paint_blue", new(0, 0, 1));
    public readonly Paintball Prefab;
    public readonly Collider Wall;
    public readonly Collider Pod;
    public readonly Rig Local;
    public readonly Rig Bot;

    public Scene()
    {
        // Clears any network manager left from before so a new scene starts offline; Online
        // assigns one later.
        NetworkManager.Singleton = null;
        Wall = Root("Wall", "Wall").AddComponent<Collider>();
        Pod = Root("Pod", "Pod").AddComponent<Collider>();
        // All three skins go into the catalog so lookups by asset ID can find them.
        var catalog = Set(ScriptableObject.CreateInstance<SkinCatalog>(), ("_skins", new List<SkinItem> { DefaultPaint, Shell, Paint }));
        Set(Root("Skins").AddComponent<Skins>(), ("_allSkins", catalog));
        Add<NetworkObject>(Pod.transform);
        Add<Paintball_Pod>(Pod.transform);

        var prefabs = Root("Prefabs").transform;
        // Deactivating the parent keeps the prefab and mark templates under it inactive in the
        // hierarchy.
        prefabs.gameObject.SetActive(false);
        Prefab = Make<Paintball>("Paintball", prefabs);
        var ball = Prefab.transform;
        // One bit for the wall's layer; for example, layer 8 gives 1 << 8 = 256.
        var walls = new LayerMask { value = 1 << Wall.gameObject.layer };
        // The hit-angle curve runs from (0,1) to (2,1), so it yields 1 across that range.
        Set(Prefab, ("painter", Set(Add<CollisionPainter>(ball), ("_markPrefab", Make<Renderer>("PaintMark", prefabs)))),
            ("decal", Make<ParticleSystem>("Decal", ball)), ("spawnDecalMask", walls), ("_hitAngleResponceCurve", AnimationCurve.Linear(0, 1, 2, 1)),
            ("hitVelocityAbsorbtion", 0.5f), ("rb", ball.GetComponent<Rigidbody>()), ("col", Add<Collider>(ball)),
            ("_renderer", Make<MeshRenderer>("Shell", ball)), ("stretchScale", 0.04f), ("_collisionLifetime", 1f), ("_maxLifetime", 5f),
            ("_defaultPaintSkin", DefaultPaint), ("_paintRenderers", new List<Renderer> { Make<Renderer>("Paint", ball) }),
            ("Splash", Set(Add<Decal_Splash>(ball), ("_playerSplash", Make<ParticleSystem>("PlayerSplash", ball)),
                ("_surfaceSplash", Make<ParticleSystem>("SurfaceSplash", ball)))));

        // Both rigs share one stats asset with loader capacity 100 and shot speed 50.
        var stats = Set(ScriptableObject.CreateInstance<MarkerStats>(), ("_loaderCapacity", 100), ("_shotSpeed", 50f));
        // Owner ids 0 and 1 match the ConnectedClients keys used in Online.
        Local = MakeRig("Player", 0, new(), stats, walls);
        Bot = MakeRig("Bot", 1, new Vector3(0, 0, 10), stats, walls);
    }

    /// <summary>
    /// Places a refill on the Loader layer; the shell and paint skins may stay null.
    /// </summary>
    public Collider MakeFillBall(int amount, ColorSkinItem shell = null, ColorSkinItem paint = null)
    {
        var ball = Root("FillBall", "Loader");
        Set(ball.AddComponent<FillBall>(), ("_fillAmount", amount), ("_shellSkin", shell), ("_paintSkin", paint));
        return ball.AddComponent<Collider>();
    }

    public void Online(bool isServer)
    {
        // Assigning Singleton makes this the active manager; listening and client are always on,
        // and server is on only when isServer is true.
        var network = NetworkManager.Singleton = new NetworkManager { IsListening = true, IsClient = true, IsServer = isServer };
        network.ConnectedClients[0] = new NetworkClient { PlayerObject = Local.Player.NetworkObject };
        network.ConnectedClients[1] = new NetworkClient { PlayerObject = Bot.Player.NetworkObject };
        network.NetworkConfig.NetworkTransport.Rtt = 40;
    }

    public static Paintball Shoot(Paintball_Marker marker)
    {
        // Snapshots the existing balls so the new one can be picked out; SingleOrDefault gives
        // null when the marker did not fire and throws if more than one ball appeared.
        var before = Object.FindObjectsOfType<Paintball>();
        marker.Shoot();
        return Object.FindObjectsOfType<Paintball>().Except(before).SingleOrDefault();
    }

    /// <summary>
    /// SendMessage reaches every component on the ball's object, and the contact normal is fixed at
    /// (0,0,-1).
    /// </summary>
    public static void Collide(Component ball, Component other, Vector3 point) =>
        ball.gameObject.SendMessage("OnCollisionEnter", new Collision(other.GetComponent<Collider>(), new ContactPoint(point, new Vector3(0, 0, -1))));

    public static void Enter(Component target, Collider other) => target.gameObject.SendMessage("OnTriggerEnter", other);

    /// <summary>
    /// Null when the source has played nothing.
    /// </summary>
    public static string Sound(Component source) => source.GetComponent<AudioSource>().lastPlayed?.name;

    /// <summary>
    /// Reads the same _BaseColor slot that CollisionPainter writes into the property block.
    /// </summary>
    public static Color ColorOf(Renderer renderer)
    {
        var block = new MaterialPropertyBlock();
        renderer.GetPropertyBlock(block);
        return block.GetColor(Shader.PropertyToID("_BaseColor"));
    }

    /// <summary>
    /// Each call advances 0.02 s, so Frames(5) amounts to 0.1 s.
    /// </summary>
    public static void Frames(int count) => Enumerable.Range(0, count).ToList().ForEach(frame => Time.Step(0.02f));

    /// <summary>
    /// Walks from the runtime type up through its base types and sets the non-public instance field
    /// of that name at each level that has one; a name that matches nothing is skipped silently and
    /// leaves the field unset. Returns target so calls can be chained.
    /// </summary>
    public static T Set<T>(T target, params (string name, object value)[] fields)
    {
        foreach (var (name, value) in fields)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)?.SetValue(target, value);
            }
        }
        return target;
    }

    /// <summary>
    /// Only the muzzle is placed, at position plus (0,1,0.5), so the bot's muzzle sits at
    /// (0,1,10.5); the root stays where it was created.
    /// </summary>
    private Rig MakeRig(string name, ulong id, Vector3 position, MarkerStats stats, LayerMask walls)
    {
        var root = Root(name).transform;
        root.gameObject.tag = "Player";
        Add<NetworkObject>(root).OwnerClientId = id;
        Add<Collider>(root);
        var player = Set(Add<Player>(root), ("_network", Add<PlayerNetwork>(root)), ("_audioSource", Add<AudioSource>(root)),
            ("_hitConfirmClip", Clip("hit_confirm")), ("_gotHitClip", Clip("got_hit")));

        var marker = Make<Rigidbody>("Marker", root);
        var muzzle = Make<ParticleSystem>("Muzzle", marker.transform);
        muzzle.transform.position = position + new Vector3(0, 1, 0.5f);
        var barrel = Make<AudioSource>("Barrel", marker.transform).transform;
        // The barrel treats the wall layer as its environment and plays the shot clip on its own
        // AudioSource.
        var barrelScript = Set(Add<Paintball_Barrel>(barrel), ("_muzzle", muzzle.transform), ("_particles", muzzle), ("_environment", walls),
            ("_audioSource", barrel.GetComponent<AudioSource>()), ("_clips", new[] { Clip("shot") }));

        var loader = Make<Paintball_Loader>("Loader", marker.transform);
        var l = loader.transform;
        // Loader parts are public fields, so they are assigned directly instead of through Set.
        loader.balls = Make<Renderer>("Balls", l).gameObject;
        loader.ballsParticles = Make<ParticleSystem>("BallsParticles", l);
        loader.NetworkBallsParticles = Make<ParticleSystem>("NetworkBallsParticles", l);
        loader.animator = Add<Animator>(l);
        loader.ballsCount = Make<TMP_Text>("Counter", l);
        loader.audioSource = Add<AudioSource>(l);
        loader._shakesoundperf = Set(Add<ShakeSoundPerformer>(l), ("_audioSource", loader.audioSource), ("_clips", new[] { Clip("rattle") }));
        loader.drain = new[] { Clip("drain") };
        loader.popOpen = new[] { Clip("pop") };

        var markerScript = Set(Add<Paintball_Marker>(marker.transform), ("_stats", stats), ("_owner", player),
            ("_interactable", marker), ("_barrel", barrelScript), ("_loader", loader), ("_paintballPrefab", Prefab));
        return new Rig(player, markerScript, barrelScript, loader);
    }

    private static GameObject Root(string name, string layer = null) =>
        new GameObject(name) { layer = layer == null ? 0 : LayerMask.NameToLayer(layer) };

    private static T Make<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    private static T Add<T>(Transform to) where T : Component => to.gameObject.AddComponent<T>();

    private static AudioClip Clip(string name) => new AudioClip { name = name };

    private static ColorSkinItem Skin(string id, Color color)
    {
        var skin = ScriptableObject.CreateInstance<ColorSkinItem>();
        skin.name = id;
        // The id serves as both the object name and the asset ID.
        return Set(skin, ("_assetID", id), ("_color", color));
    }
}
