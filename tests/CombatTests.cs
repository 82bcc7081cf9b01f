using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>Player health, experience, weapons, enemy kinds, enemy hit and death, pickups.</summary>
public class CombatTests
{
    static float Hp(Actor a) => (float)typeof(Actor).GetField("health", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(a);

    /// <summary>Islands sector 1 with its own enemies removed (their count kept) and the player landed.</summary>
    static Player Go(string weapon = "machinegun")
    {
        Scene.Start(weapon, "Islands");
        foreach (Enemy e in Host.FindAll<Enemy>()) Object.Destroy(e.gameObject);
        Scene.Frames(30);
        return Player.player;
    }

    /// <summary>A copy of the prefab in the level, placed relative to the camera (which looks along +z).</summary>
    static T Put<T>(string prefab, float x, float y, float z) where T : Component =>
        Object.Instantiate(SceneBuilder.Prefab(prefab), Player.player.cam.transform.position + new Vector3(x, y, z),
            Quaternion.identity, Level.level.transform).GetComponent<T>();

    static void Fire(int frames) => Scene.Frames(frames, ("Fire1", 1));

    /// <summary>Runs frames (holding the input) until done, at most max.</summary>
    static void Until(Func<bool> done, int max, params (string, float)[] held)
    {
        for (int i = 0; i < max && !done(); i++) Scene.Frames(1, held);
        Assert.True(done(), "condition not reached in " + max + " frames");
    }

    static int Count(string prefix) => Host.FindAll<Transform>().Count(t => t.name.StartsWith(prefix));

    [Fact]
    public void PlayerHealth_HitsBandsInvulnerabilityHealCapAndDeath()
    {
        Scene.Start("machinegun", "Islands");
        Player p = Player.player;
        p.TakeDamage(3);
        Assert.Contains("health: 10/10", Scene.Hud); // spawned, not yet grounded
        Scene.Frames(30);
        p.TakeDamage(3);
        Assert.Contains("health: 7/10", Scene.Hud);
        Assert.Equal(GameSettings.fullHealthColor, p.healthIndicator.color);
        p.TakeDamage(3);
        Assert.Contains("health: 7/10", Scene.Hud); // invulnerable just after a hit
        Scene.Frames(1);
        Assert.InRange(p.mainDigitalGlitch.intensity, 0.1f, p.hitGlitchIntensity);
        Scene.Frames(9);
        Assert.Equal(0, p.mainDigitalGlitch.intensity);
        p.TakeDamage(3);
        Assert.Equal(GameSettings.midHealthColor, p.healthIndicator.color);
        Scene.Frames(10);
        p.TakeDamage(2);
        Assert.Contains("health: 2/10", Scene.Hud);
        Assert.Equal(GameSettings.lowHealthColor, p.healthIndicator.color);
        Assert.True(p.lowPassFilter.enabled);
        Scene.Frames(10);
        Assert.Equal(0.025f, p.mainAnalogGlitch.colorDrift);
        p.TakeDamage(-20);
        Assert.Contains("health: 10/10", Scene.Hud);
        Assert.False(p.lowPassFilter.enabled);

        GameManager.score = 40;
        TextWriter stdout = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        try
        {
            p.transform.position = new Vector3(10, -150, 10);
            Scene.Frames(2);
        }
        finally { Console.SetOut(stdout); }
        Assert.Contains("Player died!", log.ToString());
        Assert.Contains("you died in sector 1 // score: 40", Scene.Hud);
        Assert.True(p == null);
    }

    // The other damageIndicator mode.
    [Fact]
    public void PlayerHealth_TintModeFadesOverlayWithoutGlitch()
    {
        GameSettings.damageIndicator = DamageIndicatorMode.Tint;
        try
        {
            Player p = Go();
            Assert.False(p.mainDigitalGlitch.enabled || p.weaponAnalogGlitch.enabled);
            p.TakeDamage(1);
            Assert.InRange(p.hitTintImage.color.a, 0.1f, p.hitTintAlpha);
            Assert.Equal(0, p.mainDigitalGlitch.intensity);
            Scene.Frames(10);
            Assert.Equal(0, p.hitTintImage.color.a);
            Assert.True(p.canTakeDamage);
        }
        finally { GameSettings.damageIndicator = DamageIndicatorMode.Default; }
    }

    [Fact]
    public void Experience_OrbsAddXpAndPendingLevelShowsOnHud()
    {
        Player p = Go();
        p.nextLevelXp = 3;
        for (int i = 0; i < 4; i++) Put<Experience>("Experience", i - 1.5f, 0, 2);
        Scene.Frames(30);
        Assert.Empty(Host.FindAll<Experience>());
        Assert.Equal(4, p.experience);
        Assert.Equal(1, p.levels);
        Assert.Contains("level: 0 (1!)", Scene.Hud);
    }

    // One big gain grants several levels, each raising nextLevelXp by floor(log2.171(2.171 + level + levels) * 50).
    [Fact]
    public void Experience_LargeGainGrantsSeveralLevels()
    {
        Player p = Go();
        p.experience = 300;
        Assert.Equal(3, p.levels);
        Assert.Equal(100 + 74 + 92 + 105, p.nextLevelXp);
        Assert.Contains("level: 0 (3!)", Scene.Hud);
        p.experience = 301;
        Assert.Equal(3, p.levels);
    }

    // Machine gun rays (shotMultiplier of them), pooled hit indicators hidden after 0.1 s.
    [Fact]
    public void Weapons_MachineGunRaysHitAndIndicatorsArePooled()
    {
        Player p = Go();
        p.shotMultiplier = 2;
        var j = Put<Jumper>("Jumper", 0, 0, 3);
        Fire(2);
        Assert.Equal(8, Hp(j));
        Assert.Equal(2, Weapon.hitIndicators.Count(h => h.gameObject.activeSelf));
        Scene.Frames(12);
        Assert.DoesNotContain(Weapon.hitIndicators, h => h.gameObject.activeSelf);
        Fire(2);
        Assert.Equal(6, Hp(j));
        Assert.Equal(2, Weapon.hitIndicators.Count);
    }

    // A machine-gunned decoration is damaged (breaks into chunks by its destroyChance).
    [Fact]
    public void Weapons_MachineGunDamagesDecoration()
    {
        Go();
        var cell = Put<Cell>("Cell", 0, -0.75f, 3);
        Crystal c = cell.topDecorators.OfType<Crystal>().First();
        c.gameObject.SetActive(true);
        Until(() => c == null, 120, ("Fire1", 1));
        Assert.InRange(Count("Crystal Chunk"), 5, 9);
    }

    // Twelve shotgun pellets share the damage.
    [Fact]
    public void Weapons_ShotgunPelletsShareDamage()
    {
        Go("shotgun");
        var j = Put<Jumper>("Jumper", 0, 0, 3);
        Fire(6);
        Assert.Equal(10 - 6, Hp(j));
    }

    // The railgun pierces actors up to the first level cell, its laser through every hit point.
    [Fact]
    public void Weapons_RailgunPiercesUpToLevelCell()
    {
        Player p = Go("railgun");
        var a = Put<Jumper>("Jumper", 0, 0, 3);
        var b = Put<Jumper>("Jumper", 0, 0, 5);
        Put<Cell>("Cell", 0, 0, 7);
        var c = Put<Jumper>("Jumper", 0, 0, 9);
        Fire(2);
        Assert.Equal(new float[] { 5, 5, 10 }, new[] { Hp(a), Hp(b), Hp(c) });
        LineRenderer line = Weapon.lasers.Single().lineRenderer;
        Assert.Equal(4, line.numPositions);
        float z = p.cam.transform.position.z;
        Assert.Equal(new[] { 2.5f, 4.5f, 6.5f }, new[] { 1, 2, 3 }.Select(i => (float)Math.Round(line.GetPosition(i).z - z, 2)));
    }

    // The rocket explodes on contact and hurts actors in its radius, except one a level cell shields.
    [Fact]
    public void Weapons_RocketBlastHurtsActorsInRadiusUnlessShielded()
    {
        Player p = Go("rocketlauncher");
        var target = Put<Jumper>("Jumper", 0, 0, 6);
        var near = Put<Jumper>("Jumper", 2, 0, 6);
        Put<Cell>("Cell", 0, 0, 7.2f);
        var shielded = Put<Jumper>("Jumper", 0, 0, 8.3f);
        Fire(1);
        Scene.Frames(30);
        Assert.Equal(new float[] { 5, 5, 10 }, new[] { Hp(target), Hp(near), Hp(shielded) });
        Assert.Contains("health: 12/12", Scene.Hud);
        Assert.Empty(Host.FindAll<Rocket>());
    }

    // Recoil blocks firing until it ends (railgun delay 1 s).
    [Fact]
    public void Weapons_NoSecondShotUntilRecoilEnds()
    {
        Player p = Go("railgun");
        var j = Put<Jumper>("Jumper", 0, 0, 3);
        Fire(50);
        Assert.Equal(5, Hp(j));
        Fire(20);
        Assert.True(j == null);
    }

    // A bouncer hurts on contact and bounces away.
    [Fact]
    public void EnemyKinds_BouncerHurtsOnContact()
    {
        Go();
        var b = Put<Bouncer>("Bouncer", 0, -0.5f, 0.6f);
        Scene.Frames(3);
        Assert.Contains("health: 9/10", Scene.Hud);
        Assert.True(b.rigid.velocity.magnitude > 1);
    }

    // A jumper in sight faces the player and hops at them.
    [Fact]
    public void EnemyKinds_JumperFacesAndHopsAtPlayer()
    {
        Player p = Go();
        var j = Put<Jumper>("Jumper", -3, -0.5f, 0);
        float y = j.transform.position.y, top = y;
        for (int i = 0; i < 200; i++)
        {
            Scene.Frames(1);
            top = Math.Max(top, j.transform.position.y);
        }
        Assert.True(top > y + 0.5f);
        Vector3 to = p.transform.position - j.transform.position;
        to.y = 0;
        Assert.True(Vector3.Dot(j.transform.forward, to.normalized) > 0.99f);
        Assert.True(to.magnitude < 2.9f);
    }

    // A melee enemy rolls at the player and hits at most once per hitDelay while touching.
    [Fact]
    public void EnemyKinds_MeleeEnemyRollsInAndHitsOncePerDelay()
    {
        Player p = Go();
        Put<MeleeEnemy>("MeleeEnemy", -3, -0.5f, 0);
        Until(() => Hp(p) < 10, 120);
        Scene.Frames(50);
        Assert.Equal(9, Hp(p));
        Scene.Frames(20);
        Assert.Equal(8, Hp(p));
    }

    // A ranged enemy turns to the player and fires projectiles that hurt on contact.
    [Fact]
    public void EnemyKinds_RangedEnemyTurnsAndShoots()
    {
        Player p = Go();
        var r = Put<RangedEnemy>("RangedEnemy", -2, -0.5f, 3);
        Until(() => Host.FindAll<Projectile>().Any(), 120);
        Projectile shot = Host.FindAll<Projectile>().Single();
        Vector3 to = p.transform.position - r.transform.position;
        to.y = 0;
        Assert.True(Vector3.Dot(r.transform.forward, to.normalized) > 0.99f);
        Until(() => Hp(p) < 10, 240);
        Assert.Contains("health: 9/10", Scene.Hud);
        Assert.True(shot == null);
    }

    // A spawner spins up and launches weaker copies of the other kinds, never of itself.
    [Fact]
    public void EnemyKinds_SpawnerLaunchesWeakerCopiesOfOtherKinds()
    {
        Go();
        var s = Put<EnemySpawner>("Enemy Spawner", 0, -0.5f, 4);
        int count = Level.level.enemyCount;
        Until(() => Level.level.enemyCount > count, 400);
        Assert.Equal(count + 1, Level.level.enemyCount);
        Assert.NotEqual(Quaternion.identity, s.transform.rotation);
        var spawned = new System.Collections.Generic.HashSet<Enemy>();
        Until(() => { spawned.UnionWith(Host.FindAll<Enemy>().Where(e => e != s)); return spawned.Count == 3; }, 900);
        Assert.All(spawned, e =>
        {
            Assert.False(e is EnemySpawner);
            Assert.Equal(5, e.maxHealth);
            Assert.Equal(1, e.maxXP);
        });
    }

    // A hit shrinks and flashes; at zero health score, explosion, corpses, XP orbs, drops and lifesteal.
    [Fact]
    public void EnemyDeath_HitShrinksFlashesThenDeathLeavesRewards()
    {
        Player p = Go("railgun");
        Perk.lifestealChance = 1;
        Perk.dropChanceMultiplier = 10;
        try
        {
            p.TakeDamage(3);
            Scene.Frames(10);
            var j = Put<Jumper>("Jumper", 0, 0, 3);
            Fire(1);
            Assert.Equal(5, Hp(j));
            Assert.True(j.transform.localScale.x < 1);
            Assert.Equal(1, j.rend.material.GetInt("_UseAlt"));
            Until(() => j == null, 90, ("Fire1", 1));
        }
        finally { Perk.lifestealChance = 0; Perk.dropChanceMultiplier = 1; }
        Assert.Equal(10, GameManager.score);
        Assert.Equal(7, Level.level.enemyCount);
        Assert.Equal(1, Count("DeathExplosion"));
        Assert.InRange(Count("Graphics(Clone)"), 3, 5);
        Assert.InRange(Count("Experience"), 10, 19);
        Assert.Equal(1, Count("Coin"));
        Assert.Equal(1, Count("HealthPickup"));
        Assert.Contains("health: 6/8", Scene.Hud); // 8 - 3 + 1 lifesteal
        Scene.Frames(2);
        Assert.Contains("score: 10", Scene.Hud);
    }

    // An enemy leaving the level dies; unseen ones vanish (without reward) once fewer than 3 remain.
    [Fact]
    public void EnemyDeath_LeavingLevelDiesAndUnseenVanishBelowThree()
    {
        Go();
        Vector3 cam = Player.player.cam.transform.position;
        var gone = Put<Bouncer>("Bouncer", 40 - cam.x, 0, 0);
        Scene.Frames(1);
        Assert.True(gone == null);
        Assert.Equal(10, GameManager.score);
        var seen = Put<Bouncer>("Bouncer", -2, 0, 3);
        Put<Cell>("Cell", 0, 0, 4);
        var hidden = Put<Bouncer>("Bouncer", 0, 0, 5);
        Scene.Frames(1);
        Assert.False(hidden == null);
        Level.level.enemyCount = 2;
        Scene.Frames(1);
        Assert.True(hidden == null);
        Assert.False(seen == null);
        Assert.Equal(10, GameManager.score);
    }

    // Every kind, not only the Bouncer, dies on leaving the level (the kinds' own Update hides Enemy.Update).
    [Fact]
    public void EnemyDeath_EveryKindLeavingLevelDies()
    {
        Go();
        float x = 40 - Player.player.cam.transform.position.x;
        Enemy[] out_ = new[] { "Jumper", "MeleeEnemy", "RangedEnemy", "Enemy Spawner" }.Select(k => Put<Enemy>(k, x, 0, 0)).ToArray();
        Scene.Frames(1);
        Assert.All(out_, e => Assert.True(e == null, e.name + " outside the level is still alive"));
        Assert.Equal(40, GameManager.score);
    }

    // An actor's heal is capped at max, and it dies once however often it is hit before Destroy takes effect.
    [Fact]
    public void Actor_HealCappedAndSingleDeath()
    {
        Go();
        var j = Put<Jumper>("Jumper", 2, 0, 3);
        Scene.Frames(1);
        j.TakeDamage(-5);
        Assert.Equal(10, Hp(j));
        j.TakeDamage(4, j.transform.position);
        j.TakeDamage(-2);
        Assert.Equal(8, Hp(j));
        j.TakeDamage(20);
        j.TakeDamage(5, Vector3.zero);
        Scene.Frames(1);
        Assert.Equal(10, GameManager.score);
        Assert.Equal(7, Level.level.enemyCount);
        Assert.Equal(1, Count("DeathExplosion"));
    }

    // Coins add money, health packs heal, drops in sight are pulled in; others flicker near their end and vanish.
    [Fact]
    public void Pickups_CoinsAndHealthPacksPulledInOthersFlickerAndVanish()
    {
        Player p = Go();
        p.TakeDamage(6);
        Scene.Frames(10);
        Put<Coin>("Coin", 0, -0.5f, 2);
        Put<HealthPickup>("HealthPickup", 1, -0.5f, 2);
        Put<Cell>("Cell", 0, -0.5f, 3);
        var hidden = Put<Coin>("Coin", 0, -0.5f, 4);
        var rend = hidden.GetComponent<MeshRenderer>();
        Scene.Frames(30);
        Assert.Contains("money: ¤1", Scene.Hud);
        Assert.InRange(Hp(p), 5, 8);
        bool flicker = false;
        for (int i = 30; i < 270; i++)
        {
            Scene.Frames(1);
            if (i < 230) Assert.True(rend.enabled); // steady until the last fifth of its 5 s
            else flicker |= !rend.enabled;
        }
        Assert.True(flicker && hidden.gameObject.activeSelf);
        Scene.Frames(60);
        Assert.False(hidden.gameObject.activeSelf);
        Assert.Contains("money: ¤1", Scene.Hud);
    }

    // Drop chances - Drop's clamped after the perk multiplier; HealthPickup's 0 at full, rising as health falls.
    [Fact]
    public void Pickups_DropChances()
    {
        Player p = Go();
        Drop coin = SceneBuilder.Prefab("Coin").GetComponent<Coin>(), health = SceneBuilder.Prefab("HealthPickup").GetComponent<HealthPickup>();
        Assert.Equal(0.5f, coin.GetDropChance());
        Assert.Equal(0, health.GetDropChance());
        p.TakeDamage(5);
        Assert.Equal(0.25f, health.GetDropChance());
        Scene.Frames(10);
        p.TakeDamage(4);
        Assert.Equal(0.45f, health.GetDropChance(), 5);
        Perk.dropChanceMultiplier = 3;
        try
        {
            Assert.Equal(1, coin.GetDropChance());
            Assert.Equal(1, health.GetDropChance());
        }
        finally { Perk.dropChanceMultiplier = 1; }
    }
}
