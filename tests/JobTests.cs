/*
 * xUnit tests that drive the marker, barrel, loader and paintballs through the stub engine. They
 * advance simulated frames with Frames and check positions, velocities, sounds, animator flags,
 * particle bursts and network behaviour. Tests shoot with the local rig or a bot rig, and they
 * force random outcomes by setting prefab fields such as reboundChance or bounceChance.
 */
using System;
using System.IO;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;
using Xunit;

public class JobTests : Scene
{
    /// <summary>
    /// Default contact point used by ShootAt, at height 1 and z = 5.
    /// </summary>
    private static readonly Vector3 Point = new(0, 1, 5);

    /// <summary>
    /// xUnit builds a fresh instance for each test, so one frame runs before every test.
    /// </summary>
    public JobTests() => Frames(1);

    private Paintball_Loader Loader => Local.Loader;
    private bool LidOpen => Loader.animator.GetBool("LidOpen");

    [Fact]
    public void J1_ShootAPaintball()
    {
        Assert.Null(Shoot(Local.Marker));
        Loader.Fill();
        var ball = Shoot(Local.Marker);
        // The ball leaves the muzzle at 50 along +z, and the loader drops to 99.
        Assert.Equal((Local.Barrel.Muzzle.position, new Vector3(0, 0, 50), 99), (ball.transform.position, ball.Rigidbody.velocity, Loader.CurrentAmount));
        Assert.True(Local.Barrel.Particles.isPlaying && Sound(Local.Barrel) == "shot");
        Frames(1);
        // After one frame the shell is stretched to a z scale of 2.
        Assert.Equal(2f, Find<MeshRenderer>(ball, "Shell").transform.localScale.z);
        Local.Barrel.UpdateCanShootState(false);
        Assert.Null(Shoot(Local.Marker));
    }

    [Fact]
    public void J2_SplatOnASurface()
    {
        var ball = ShootAt(Local, Wall);
        Assert.False(ball.Collider.enabled || Find<MeshRenderer>(ball, "Shell").enabled || !ball.Rigidbody.isKinematic);
        Assert.True(Playing(ball, "Decal") && Playing(ball, "SurfaceSplash"));
        // (0, 1, 5) + (0, 0, -0.02) = (0, 1, 4.98): the ball stops 0.02 short of the contact
        // point, on the shooter's side.
        Assert.Equal(Point + new Vector3(0, 0, -1) * 0.02f, ball.transform.position);
        var mark = Assert.Single(Wall.GetComponentsInChildren<Renderer>());
        Assert.Equal((Point, DefaultPaint.Color), (mark.transform.position, ColorOf(mark)));
        // After 51 frames the splatted ball has been destroyed.
        Frames(51);
        Assert.True(ball == null);
        Wall.gameObject.layer = 0;
        Assert.False(Playing(ShootAt(Local, Wall), "Decal"));
        Set(Prefab, ("reboundChance", 100));
        // With rebound certain, the ball keeps moving along +z at 25, half the launch speed of 50.
        Assert.Equal(new Vector3(0, 0, 25), ShootAt(Local, Wall).Rigidbody.velocity);
    }

    [Fact]
    public void J3_BallLifetime_BallAgainstBall()
    {
        Loader.Fill();
        var lost = Shoot(Local.Marker);
        var late = Shoot(Local.Marker);
        // Two balls that touch ignore each other, and the first one stays active.
        Collide(lost, late.Collider, Point);
        Assert.True(Physics.GetIgnoreCollision(lost.Collider, late.Collider) && lost.Collider.enabled);
        Frames(225);
        Collide(late, Wall, Point);
        Frames(30);
        // After 255 frames the ball that never hit a surface has expired. The ball that hit the
        // wall at frame 225 still exists 30 frames later.
        Assert.True(lost == null && late != null);
    }

    [Fact]
    public void J4_HitAPlayerOffline()
    {
        var ball = ShootAt(Local, Bot.Player);
        // Offline, the shooter hears hit_confirm and the bot is not marked hit.
        Assert.True(Sound(Local.Player) == "hit_confirm" && Playing(ball, "PlayerSplash") && !Bot.Player.IsHit);
        ShootAt(Bot, Local.Player);
        Assert.True(Local.Player.IsHit && Sound(Local.Player) == "got_hit");
        // Any object tagged Player counts as a player hit.
        Wall.gameObject.tag = "Player";
        ShootAt(Local, Wall);
        Assert.Equal("hit_confirm", Sound(Local.Player));
    }

    [Fact]
    public void J5_HitAPlayerOnline()
    {
        Online(true);
        var far = new Vector3(0, 1, 30);
        // A bounceChance of 100 forces a bounce off the far player, so no hit registers.
        Set(Prefab, ("bounceChance", 100));
        ShootAt(Local, Bot.Player, far);
        Assert.False(Bot.Player.IsHit);
        Set(Prefab, ("bounceChance", 0));
        var log = new StringWriter();
        // Captures console output to check the hit line logged by PlayerNetwork.
        Console.SetOut(log);
        ShootAt(Local, Bot.Player, far);
        Assert.True(Bot.Player.IsHit);
        // The line contains shooter id 0 and target id 1, shoot position (0, 1, 0.5), the far
        // point as the hit position, and the round-trip time of 20.
        Assert.Contains("Player 0 hit player 1; Shoot pos: (0.00, 1.00, 0.50); Hit pos: (0.00, 1.00, 30.00); Rtt: 20", log.ToString());
    }

    [Fact]
    public void J6_PaintballSkins()
    {
        var ball = UnityEngine.Object.Instantiate(Prefab);
        // Explicit skins colour the shell and paint meshes; with null skins the paint falls back
        // to the default paint colour.
        ball.Init(true, Local.Player, Shell, Paint);
        Assert.Equal(Shell.Color, ColorOf(Find<MeshRenderer>(ball, "Shell")));
        Assert.Equal((Paint.Color, Paint.Color), (ColorOf(Find<Renderer>(ball, "Paint")), ball.PaintColor));
        ball.Init(true, Local.Player, null, null);
        Assert.Equal(DefaultPaint.Color, ball.PaintColor);
    }

    [Fact]
    public void J7_Barrel()
    {
        var barrel = Local.Barrel;
        // A collider staying inside the barrel's trigger blocks shooting until it exits.
        barrel.gameObject.SendMessage("OnTriggerStay", Wall);
        Assert.False(barrel.CanShoot);
        barrel.gameObject.SendMessage("OnTriggerExit", Wall);
        Assert.True(barrel.CanShoot);
    }

    [Fact]
    public void J8_LoaderSetUpAndCounter()
    {
        Assert.Equal((100, "0"), (Loader.Capacity, Loader.ballsCount.text));
        Loader.CurrentAmount = 6;
        // Six balls show the balls object and set BallsActive; five hide the object and clear the
        // flag.
        Assert.True(Loader.ballsCount.text == "6" && Loader.balls.activeSelf && Loader.animator.GetBool("BallsActive"));
        Loader.CurrentAmount = 5;
        Assert.False(Loader.balls.activeSelf || Loader.animator.GetBool("BallsActive"));
        Shake();
        Assert.Equal("rattle", Sound(Loader));
    }

    [Fact]
    public void J9_Refill()
    {
        var closedLid = MakeFillBall(10);
        Enter(Loader, closedLid);
        Enter(Loader, Pod);
        Enter(Loader, MakeFillBall(10));
        Loader.gameObject.SendMessage("OnTriggerExit", Pod);
        // The amount ends at 10 rather than 20, the first fill ball is destroyed, and the lid
        // stays open until the next frame.
        Assert.True(Loader.CurrentAmount == 10 && closedLid == null && LidOpen);
        Frames(1);
        Assert.False(LidOpen);
        // With FastLoader a fill ball loads while the lid stays closed.
        Loader.FastLoader = true;
        Enter(Loader, Pod);
        Enter(Loader, MakeFillBall(10));
        Assert.True(Loader.CurrentAmount == 20 && !LidOpen);
        Loader.CurrentAmount = 100;
        Online(false);
        // A loader already at 100 gains no balls from a fill ball but still takes its shell and
        // paint skins, and the next shot uses that paint.
        Enter(Loader, MakeFillBall(10, Shell, Paint));
        Assert.Equal((100, Shell, Paint), (Loader.CurrentAmount, Loader.NetworkShellSkin, Loader.NetworkPaintSkin));
        Assert.Equal(Paint.Color, Shoot(Local.Marker).PaintColor);
    }

    [Fact]
    public void J10_AmmoAndRattle()
    {
        Loader.CurrentAmount = 1;
        Shoot(Local.Marker);
        Assert.True(Loader.CurrentAmount == 0 && Sound(Loader) == "rattle" && !Loader.CanShoot());
        Loader.audioSource.lastPlayed = null;
        Shake();
        Assert.Null(Sound(Loader));
        Online(false);
        // Sets the private mode field, so a shot at zero ammo still fires and the count stays at
        // 0.
        Set(Local.Player.Network, ("_playerModeInfo", new PlayerModeInfo { InfiniteAmmo = true }));
        Assert.True(Shoot(Local.Marker) != null && Loader.CurrentAmount == 0);
    }

    [Fact]
    public void J11_Drain()
    {
        Loader.CurrentAmount = 45;
        Loader.OpenLid(false);
        Frames(1);
        Assert.Equal(45, Loader.CurrentAmount);
        // Opening the lid alone keeps all 45 balls. Turning the loader upside down drains them,
        // with a burst count of 4 and the drain sound.
        Loader.transform.up = new(0, -1, 0);
        Frames(1);
        Assert.Equal((0, 4, "drain"), (Loader.CurrentAmount, Burst(), Sound(Loader)));
        Online(true);
        Loader.CurrentAmount = 45;
        Frames(1);
        Assert.Equal(4, Burst());
    }

    [Fact]
    public void J12_Lid()
    {
        Loader.LidState();
        Assert.True(LidOpen && Sound(Loader) == "pop");
        Loader.CloseLid(true);
        Assert.False(LidOpen);
        Loader.OpenLid(true);
        Assert.True(LidOpen);
    }

    [Fact]
    public void J13_LoaderOnTheNetwork()
    {
        Online(false);
        var remote = Bot.Loader;
        var paintSkinId = new NetworkVariable<FixedString32Bytes>();
        // Gives the bot's loader skin network variables: the shell id is set before spawn, and the
        // paint id is changed after it.
        Set(remote, ("NetworkShellSkinId", new NetworkVariable<FixedString32Bytes>("shell_red")), ("NetworkPaintSkinId", paintSkinId));
        remote.OnNetworkSpawn();
        Loader.OnNetworkSpawn();
        Frames(40);
        Assert.True(remote.ballsParticles.gameObject.activeSelf);
        Frames(20);
        paintSkinId.Value = "paint_blue";
        // The remote balls particles are shown after 40 frames. Twenty frames later, once the
        // paint id changes, they and the local network particles are hidden.
        Assert.False(remote.ballsParticles.gameObject.activeSelf || Loader.NetworkBallsParticles.gameObject.activeSelf);
        Assert.Equal((Shell, Paint, Shell.Color), (remote.NetworkShellSkin, remote.NetworkPaintSkin, ColorOf(remote.NetworkBallsParticles.GetComponent<Renderer>())));
        remote.animator.SetBool("BallsActive", true);
        Frames(1);
        Assert.True(remote.balls.activeSelf);
        // With capacity 0, the particle rain uses 10 cycles.
        Set(remote, ("_capacity", 0)).Init(Bot.Marker);
        remote.gameObject.SendMessage("TriggerParticleRainClientRpc");
        Assert.Equal(10, remote.NetworkBallsParticles.emission.GetBurst(0).cycleCount);
        var balls = Loader.balls.GetComponent<Renderer>();
        Loader.ApplyShellSkinOffline(Shell);
        Assert.NotEqual(Shell.Color, ColorOf(balls));
        // ApplyShellSkinOffline colours the balls only when there is no NetworkManager at all.
        NetworkManager.Singleton = null;
        Loader.ApplyShellSkinOffline(Shell);
        Assert.Equal(Shell.Color, ColorOf(balls));
    }

    /// <summary>
    /// Fills the rig's loader, shoots, waits one frame and then makes the ball collide with the
    /// target at the given or default point.
    /// </summary>
    private static Paintball ShootAt(Rig rig, Component target, Vector3? point = null)
    {
        rig.Loader.Fill();
        var ball = Shoot(rig.Marker);
        Frames(1);
        Collide(ball, target, point ?? Point);
        return ball;
    }

    private void Shake()
    {
        Local.Marker.Interactable.velocity = new(5, 0, 0);
        Frames(1);
    }

    private int Burst() => Loader.ballsParticles.emission.GetBurst(0).cycleCount;

    private static bool Playing(Component ball, string name) => Find<ParticleSystem>(ball, name).isPlaying;

    /// <summary>
    /// Matches components of type T under root by their GameObject's name, and gives default when
    /// none matches.
    /// </summary>
    private static T Find<T>(Component root, string name) => Array.Find(root.GetComponentsInChildren<T>(), c => (c as Component).gameObject.name == name);
}
