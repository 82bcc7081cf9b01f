/*
 * Tests player look, movement, pause and visual effects in a built level, and the seeded random
 * helper Nyx. Each scene test starts a fresh world with Scene.Start and then drives it with
 * Scene.Frames, which holds named axes and buttons for a number of frames. It then reads
 * transforms, HUD text and static game state. The helpers at the top measure the body's yaw, the
 * camera's pitch and the turn modulo 360, so comparisons survive wrap-around. The Nyx tests reseed
 * before drawing because the generator's state is global and every draw advances it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallanix;
using InControl;
using UnityEngine;
using Xunit;

// Looking, moving, pause, effects and Nyx.
public class ControlTests
{
    /// <summary>
    /// Yaw is read from the body's world rotation, because horizontal look turns the player object
    /// itself.
    /// </summary>
    static float Yaw(Player p) => p.transform.eulerAngles.y;
    /// <summary>
    /// Pitch is read from the camera's local rotation in Unity's 0 to 360 range, so looking 20° up
    /// reads as 340.
    /// </summary>
    static float Pitch(Player p) => p.cam.transform.localRotation.eulerAngles.x;
    /// <summary>
    /// Adding 360 before the modulo keeps the result positive when yaw wraps past zero, e.g. from
    /// 350 to 20 gives (20 - 350 + 360) % 360 = 30.
    /// </summary>
    static float Turned(Player p, float yaw) => (Yaw(p) - yaw + 360) % 360;
    static HelixMouseLook Look(Player p) => p.cam.GetComponent<HelixMouseLook>();

    [Fact]
    public void LookTurnsBodyPitchesCameraLocksCursorNotWhilePaused()
    {
        Scene.Start("machinegun", "Islands");
        Player p = Player.player;
        float yaw = Yaw(p);
        // Ten frames of Mouse X 3 and Mouse Y 2 should give 3 × 10 = 30° of yaw and 2 × 10 = 20°
        // of pitch, so one axis unit per frame is one degree.
        Scene.Frames(10, ("Mouse X", 3), ("Mouse Y", 2));
        Assert.Equal(30, Turned(p, yaw), 2);
        Assert.Equal(340, Pitch(p), 2); // 20° up
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Look(p).lockCursor = false;
        // The cleared lockCursor flag only reaches the cursor on the next frame.
        Scene.Frames(1);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Scene.Frames(1, ("Cancel", 1));
        Assert.True(GameManager.paused);
        yaw = Yaw(p);
        // While paused, the same input as before must leave both yaw and pitch where they were.
        Scene.Frames(10, ("Mouse X", 3), ("Mouse Y", 2));
        Assert.Equal(yaw, Yaw(p), 3);
        Assert.Equal(340, Pitch(p), 2);
    }

    [Fact]
    public void HelixWalksJumpsCountsJumpsOnHudAndBobs()
    {
        Scene.Start("machinegun", "Islands");
        Player p = Player.player;
        Helix h = p.helix;
        // Thirty frames let the player drop onto the ground before grounded state is checked.
        Scene.Frames(30);
        Assert.True(h.isGrounded);
        // The HUD shows one star per jump left, and there are two at rest.
        Assert.Contains("[**]", Scene.Hud);
        Scene.Frames(1, ("Jump", 1));
        // The jump sets vertical velocity to exactly 6 in the frame it is pressed.
        Assert.Equal(6, p.rigid.velocity.y, 3);
        Scene.Frames(1);
        Assert.Contains("[*]", Scene.Hud);
        Assert.False(h.isGrounded);
        Scene.Frames(1, ("Jump", 1)); // second jump in the air
        Scene.Frames(1);
        Assert.Contains("[]", Scene.Hud);
        Scene.Frames(1, ("Jump", 1)); // none left
        // With no jumps left the press adds nothing, and gravity has already pulled velocity below
        // 6.
        Assert.True(p.rigid.velocity.y < 6);
        // Ninety frames are enough to land, which refills both jumps.
        Scene.Frames(90);
        Assert.True(h.isGrounded);
        Assert.Contains("[**]", Scene.Hud);
        Vector3 a = p.transform.position;
        Scene.Frames(20, ("Vertical", 1));
        Vector3 b = p.transform.position;
        // At 60 frames a second, 20 frames at 6 units/s is 2 units, and the range allows for
        // speeding up from rest.
        Assert.InRange(b.z - a.z, 1.5f, 2.1f); // 6 units/s along the body's forward
        Assert.InRange(b.x - a.x, -0.1f, 0.1f);
        // The camera's resting local height is 0.5, and walking moves it off that height.
        Assert.NotEqual(0.5f, p.cam.transform.localPosition.y, 3); // bobbing
        Scene.Frames(1);
        Assert.Equal(0.5f, p.cam.transform.localPosition.y, 4); // bob rests when still
    }

    [Fact]
    public void CancelPausesTimeEnemiesAndFiringAndResetsHitEffects()
    {
        Scene.Start("machinegun", "Islands");
        Player p = Player.player;
        Scene.Frames(30);
        // Damage starts the hit effects and a spell without damage, which is still running two
        // frames later.
        p.TakeDamage(1);
        Scene.Frames(2); // hit glitch halfway
        Assert.False(p.canTakeDamage);
        Scene.Frames(1, ("Cancel", 1));
        var enemies = Host.FindAll<Enemy>().ToList();
        var at = enemies.Select(e => e.transform.position).ToList();
        float t = Time.time;
        Assert.True(GameManager.paused);
        Assert.Equal(0, Time.timeScale);
        // The tuple copies the values right after pausing, and the final assert compares them.
        var reset = (p.canTakeDamage, p.mainDigitalGlitch.intensity, p.mainAnalogGlitch.colorDrift);
        Scene.Frames(60, ("Fire1", 1));
        // With timeScale at 0, Time.time must not advance over 60 frames.
        Assert.Equal(t, Time.time);
        Assert.Equal(at, enemies.Select(e => e.transform.position));
        // The weapon rests at local z 0.8 and recoil pulls it back, so an unchanged z shows that
        // nothing was fired.
        Assert.Equal(0.8f, p.weapon.transform.localPosition.z, 3); // no recoil: no shot
        Scene.Frames(1, ("Cancel", 1));
        Assert.False(GameManager.paused);
        Assert.Equal(1, Time.timeScale);
        Scene.Frames(3, ("Fire1", 1));
        // After unpausing, three frames of Fire1 are enough to show recoil.
        Assert.True(p.weapon.transform.localPosition.z < 0.8f);
        Assert.Equal((true, 0f, 0f), reset); // hit effects reset on pausing
    }

    [Fact]
    public void EffectsSkyboxTurnsExplosionTintsAndExpiresLaserThinsScreenShakeIdle()
    {
        Scene.Start("railgun", "Islands");
        Player p = Player.player;
        Skybox sky = Host.FindAll<SkyboxAnimator>().Single().skybox;
        // Skybox rotation follows the frame count with integer division, e.g. frame 1000 gives
        // 1000 / 5 % 360 = 200.
        Assert.Equal(Time.frameCount / 5 % 360, sky.material.GetInt("_Rotation"));
        Enemy e = Host.FindAll<Enemy>().First();
        e.TakeDamage(1000);
        // The explosion is found by the dead enemy's position, because other explosions may exist.
        DeathExplosion d = Host.FindAll<DeathExplosion>().Single(x => x.transform.position == e.transform.position);
        Assert.Equal(GameSettings.enemyColor, d.GetComponent<ParticleSystem>().main.startColor);
        Scene.Frames(30);
        Scene.Frames(3, ("Fire1", 1));
        // Weapon.lasers pools the beams, and a laser reports itself unavailable while it is drawn.
        WeaponLaser l = Assert.Single(Weapon.lasers);
        Assert.False(l.available);
        Assert.Equal(GameSettings.playerColor, l.lineRenderer.material.color);
        // Partway through its fade, the beam width lies strictly between 0 and 0.1.
        Assert.InRange(l.lineRenderer.widthCurve.keys[0].value, 0.001f, 0.099f);
        Scene.Frames(10);
        // Ten frames later the width has reached 0 and the laser is back in the pool.
        Assert.Equal(0, l.lineRenderer.widthCurve.keys[0].value);
        Assert.True(l.available);
        Scene.Frames(60);
        Scene.Frames(3, ("Fire1", 1));
        // A second shot reuses the pooled laser instead of creating another.
        Assert.Same(l, Assert.Single(Weapon.lasers));
        Assert.False(l.available);
        Transform cam = p.cam.transform;
        // A ScreenShake with no shake requested must leave the camera's local pose untouched.
        cam.gameObject.AddComponent<ScreenShake>();
        Vector3 pos = cam.localPosition;
        Quaternion rot = cam.localRotation;
        Scene.Frames(1080);
        // Counting from the kill, 30 + 3 + 10 + 60 + 3 + 1080 = 1186 frames, about 19.8 s at 60
        // frames a second, so the explosion still exists.
        Assert.True(d != null); // just under 20 s
        Assert.Equal(pos, cam.localPosition);
        Assert.Equal(rot, cam.localRotation);
        Scene.Frames(20);
        // Twenty more frames pass 20 s, and the explosion has been destroyed.
        Assert.True(d == null);
    }

    /// <summary>
    /// Weights 0, 2, 0 and 1 mean that only entries 1 and 3 can be drawn, entry 1 about two times
    /// in three.
    /// </summary>
    static readonly List<WeightedRandomObject> weighted = new List<WeightedRandomObject>
    {
        new WeightedRandomObject { value = Shader.Find("a"), weight = 0 },
        new WeightedRandomObject { value = Shader.Find("b"), weight = 2 },
        new WeightedRandomObject { value = Shader.Find("c"), weight = 0 },
        new WeightedRandomObject { value = Shader.Find("d"), weight = 1 },
    };

    /// <summary>
    /// One round of every Nyx draw and list extension, in a fixed order. The shuffles are joined
    /// into strings so that equality compares their contents.
    /// </summary>
    static object[] Draws() => new object[]
    {
        Nyx.value, Nyx.Range(2f, 4f), Nyx.Range(3, 9), Nyx.Normal(5, 2), Nyx.IntNormal(), Nyx.InsideCircleV3(2),
        Nyx.OnCircle(3), Nyx.OnCircleV3(3), Nyx.InsideSphere(2), Nyx.OnSphere(2),
        string.Join(",", new List<int> { 1, 2, 3, 4, 5 }.Shuffle()), string.Join(",", new[] { 1, 2, 3 }.Shuffle()),
        new List<int> { 1, 2, 3 }.Choice(), new[] { 4, 5, 6 }.Choice(), weighted.WeightedChoice(),
    };

    [Fact]
    public void NyxReplaysTheSameDrawsForTheSameSeed()
    {
        Nyx.Initialize(9);
        // Twenty rounds are recorded under seed 9, replayed under the same seed, and must differ
        // under seed 10.
        object[] a = Enumerable.Range(0, 20).SelectMany(_ => Draws()).ToArray();
        Nyx.Initialize(9);
        Assert.Equal(a, Enumerable.Range(0, 20).SelectMany(_ => Draws()));
        Nyx.Initialize(10);
        Assert.NotEqual(a, Enumerable.Range(0, 20).SelectMany(_ => Draws()));
        var list = new List<int> { 1, 2, 3, 4, 5 };
        // Shuffle returns a new list, leaves its source in order and keeps the same elements.
        List<int> s = list.Shuffle();
        Assert.Equal(new[] { 1, 2, 3, 4, 5 }, list); // kept
        Assert.Equal(list, s.OrderBy(x => x));
    }

    [Fact]
    public void NyxRangeBounds()
    {
        Nyx.Initialize(3);
        var d = Enumerable.Range(0, 3000).ToList();
        // Over 3000 draws, integer Range gives every value from min up to max - 1 and never max
        // itself.
        Assert.Equal(new[] { 3, 4, 5 }, d.Select(_ => Nyx.Range(3, 6)).Distinct().OrderBy(x => x));
        Assert.Equal(new[] { -2, -1 }, d.Select(_ => Nyx.Range(-2, 0)).Distinct().OrderBy(x => x));
        // 0.99999994 is the largest float below 1, so float draws stay below their upper bound.
        Assert.All(d.Select(_ => Nyx.Range(-1f, 1f)), f => Assert.InRange(f, -1, 0.99999994f));
        Assert.All(d.Select(_ => Nyx.value), f => Assert.InRange(f, 0, 0.99999994f));
    }

    /// <summary>
    /// Skip reseeds and throws away a number of draws, so the next Nyx call uses the chosen draw.
    /// </summary>
    static void Skip(int seed, int draws)
    {
        Nyx.Initialize(seed);
        for (int i = 0; i < draws; i++) _ = Nyx.value;
    }

    [Fact]
    public void NyxIntRangeExcludesMaxOnTheTopDraws()
    {
        // Seed 40's draw 36183 is 0.99999994f: 0.99999994 × 3 + 3 rounds to 6 in float.
        Skip(40, 36182);
        // Integer Range must not return max even when scaling in float rounds up to it.
        Assert.InRange(Nyx.Range(3, 6), 3, 5);
        // Seed 122's draw 180175 is a double just below 1: value rounds it to 1f.
        Skip(122, 180174);
        Assert.InRange(Nyx.Range(0, 4), 0, 3);
        // Reseeding and skipping again repeats the same top draw for the float overload.
        Skip(122, 180174);
        Assert.True(Nyx.Range(0f, 4f) < 4);
    }

    [Fact]
    public void NyxPointsLieInOrOnTheirCircleOrSphere()
    {
        Nyx.Initialize(4);
        for (int i = 0; i < 500; i++)
        {
            // The small tolerance allows for float rounding of points on the boundary.
            Assert.True(Nyx.InsideSphere(3).magnitude <= 3.0001f);
            Assert.Equal(2, Nyx.OnSphere(2).magnitude, 3);
            Vector3 c = Nyx.InsideCircleV3(2);
            // Circle points returned as Vector3 lie in the XY plane, with z exactly 0.
            Assert.True(c.magnitude <= 2.0001f && c.z == 0);
            Assert.Equal(3, Nyx.OnCircle(3).magnitude, 3);
            c = Nyx.OnCircleV3(3);
            Assert.True(Mathf.Abs(c.magnitude - 3) < 1e-3f && c.z == 0);
        }
    }

    [Fact]
    public void NyxWeightedChoiceSkipsZeroWeightsAndEmptyChoicesFail()
    {
        Nyx.Initialize(2);
        var picks = Enumerable.Range(0, 3000).Select(_ => weighted.WeightedChoice()).ToList();
        Assert.DoesNotContain(weighted[0].value, picks);
        Assert.DoesNotContain(weighted[2].value, picks);
        // With 3000 picks at 2 : 1, about 2000 should be entry 1, and the range allows ±150.
        Assert.InRange(picks.Count(x => x == weighted[1].value), 1850, 2150); // 2 : 1
        // A list whose only entry has no weight set yields null, as does an empty list.
        Assert.Null(new List<WeightedRandomObject> { new WeightedRandomObject { value = weighted[0].value } }.WeightedChoice());
        Assert.Null(new List<WeightedRandomObject>().WeightedChoice());
        // Choice on an empty collection throws the indexer's own exception, which differs between
        // List and array.
        Assert.Throws<ArgumentOutOfRangeException>(() => new List<int>().Choice());
        Assert.Throws<IndexOutOfRangeException>(() => new int[0].Choice());
    }

    [Fact]
    public void LookDropsFramesWhosePitchPassesNinety()
    {
        Scene.Start("machinegun", "Islands");
        Player p = Player.player;
        float yaw = Yaw(p);
        // Pitch runs 20, 40, 60, 80, and the fifth frame would reach 100, so that frame's pitch is
        // dropped.
        Scene.Frames(5, ("Mouse X", 1), ("Mouse Y", 20)); // 20..80, then 100 dropped
        Assert.Equal(80, Look(p).rotX, 3);
        // A rotX of 80 upward shows as a camera pitch of 360 - 80 = 280.
        Assert.Equal(280, Pitch(p), 2);
        Assert.Equal(5, Turned(p, yaw), 2); // the body still turns
        Scene.Frames(1, ("Mouse Y", -180)); // -100: dropped
        Assert.Equal(80, Look(p).rotX, 3);
        Scene.Frames(1, ("Mouse Y", -170)); // -90: allowed
        // From 80, a move of -170 lands exactly on -90, so the limit includes ±90 and the camera
        // pitch reads 90, straight down.
        Assert.Equal(-90, Look(p).rotX, 3);
        Assert.Equal(90, Pitch(p), 1);
    }

    [Fact]
    public void LookInvertsPitchPerInControlAndStillStopsAtNinety()
    {
        // The setup callback inverts Y on InControlManager before the first frame runs.
        Scene.Start("machinegun", "Islands", 1, () => Host.FindAll<InControlManager>().Single().invertYAxis = true);
        Player p = Player.player;
        // With inversion, 3 × 10 = 30 of Mouse Y looks down, shown as a positive pitch of 30.
        Scene.Frames(3, ("Mouse Y", 10));
        Assert.Equal(30, Pitch(p), 2); // looks down
        Scene.Frames(3, ("Mouse Y", 25)); // 55, 80, then 105 dropped
        // Under inversion rotX still holds 80 after the drop, and the camera pitch is 80 instead
        // of 280.
        Assert.Equal(80, Look(p).rotX, 3);
        Assert.Equal(80, Pitch(p), 2);
    }

    [Fact]
    public void ControllerLookRampsFromStartLookSpeedAfterTheStickRests()
    {
        Scene.Start("machinegun", "Islands");
        Player p = Player.player;
        HelixMouseLook look = Look(p);
        Scene.Frames(1, ("Right Stick X", 10));
        Scene.Frames(1); // stick rests: ramp restarts
        // A frame with the stick at rest resets the ramp multiplier to startLookSpeed.
        Assert.Equal(look.startLookSpeed, look.lookSpeedMultiplier);
        float yaw = Yaw(p);
        Scene.Frames(1, ("Right Stick X", 10));
        // The first stick frame turns 10 × (0.8 + 1/60) ≈ 10.17°, slower than full speed.
        Assert.Equal(10 * (0.8f + 1 / 60f), Turned(p, yaw), 2);
        Scene.Frames(15, ("Right Stick X", 10));
        yaw = Yaw(p);
        Scene.Frames(1, ("Right Stick X", 10));
        // After 15 more frames the ramp has reached full speed, so one frame turns exactly 10°.
        Assert.Equal(10, Turned(p, yaw), 2);
        Scene.Frames(1);
        yaw = Yaw(p);
        Scene.Frames(1, ("Mouse X", 5)); // mouse: full speed at once
        // Mouse input skips the ramp and turns its full amount in the first frame.
        Assert.Equal(5, Turned(p, yaw), 2);
    }

    [Fact]
    public void ViewBobOffKeepsTheCameraStill()
    {
        // viewBob is static, so it is restored in finally to keep later tests, which expect
        // bobbing, unaffected.
        GameSettings.viewBob = false;
        try
        {
            Scene.Start("machinegun", "Islands");
            Scene.Frames(30);
            Scene.Frames(20, ("Vertical", 1));
            Assert.True(Player.player.helix.isGrounded);
            // Even while walking on the ground, the camera stays at its resting height of 0.5.
            Assert.Equal(0.5f, Player.player.cam.transform.localPosition.y, 5);
        }
        finally { GameSettings.viewBob = true; }
    }

    [Fact]
    public void PauseStopsFixedStepsAndHelix()
    {
        Scene.Start("machinegun", "Islands");
        Player p = Player.player;
        Scene.Frames(30);
        Scene.Frames(1, ("Cancel", 1));
        Vector3 at = Player.position;
        // Moving the transform while paused should not be picked up by Player.position.
        p.transform.position += Vector3.up;
        Scene.Frames(1, ("Jump", 1));
        Scene.Frames(10, ("Vertical", 1));
        Assert.Equal(at, Player.position); // Player.FixedUpdate did not run
        // The jump pressed while paused is not used, so both jumps remain.
        Assert.Equal(2, p.helix.numJumps);
        Assert.Equal(0, p.rigid.velocity.z);
    }
}
