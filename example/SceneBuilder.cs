/*
 * Build must run before anything else here: it sets the shared prefabs root and cube mesh that
 * every helper reads. The helpers each make one object under that root and fill in its fields, and
 * Build passes their results into one another. Drops and the explosion go to every enemy, enemies
 * and the exit to every level, and the cell to each level or chunk. Scene roots come from Root,
 * are collected in a list and switched on only at the end, so no component wakes before its fields
 * are set. Prefab then reads the root left by the last Build.
 */
using System.Collections.Generic;
using Gallanix;
using InControl;
using Kino;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds, in code, what the game's scene holds: the layers, the prefabs under an inactive root and the scene
/// objects, wired while inactive and then switched on. Art is placeholder: one cube mesh, plain materials and
/// silent clips.
/// </summary>
public static class SceneBuilder
{
    /// <summary>The weapon names Build accepts.</summary>
    public static readonly string[] Weapons = { "machinegun", "shotgun", "railgun", "rocketlauncher" };

    /// <summary>
    /// Root of the inactive template objects, replaced by each Build; Prefab reads it, so calling
    /// Prefab before any Build fails on a null transform.
    /// </summary>
    static Transform prefabs;
    /// <summary>
    /// One mesh shared by every Visual call; it must exist before the first helper runs.
    /// </summary>
    static Mesh cube;

    /// <summary>Builds the whole scene for that weapon (one of Weapons) and returns its GameManager.</summary>
    public static GameManager Build(string weapon)
    {
        // The mask LayerMask.GetMask("Level") given to the Jumper depends on layer 8 being named
        // here first; layers 9 and 11 are the two bits cleared from each weapon's layerMask.
        Host.NameLayer(8, "Level");
        Host.NameLayer(9, "Player");
        Host.NameLayer(11, "Bodies");
        cube = new Mesh { name = "Cube" };
        var v = new List<Vector3>();
        // Bit 0 of i picks x, bit 1 y and bit 2 z, giving the eight corners of a unit cube centred
        // on the origin; for example, i = 5 (binary 101) gives (0.5, -0.5, 0.5). Only vertices are
        // set, no triangles.
        for (int i = 0; i < 8; i++) v.Add(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, (i >> 2) - 0.5f));
        cube.vertices = v.ToArray();
        // The root is switched off before any child is added, so every template under it stays
        // inactive in the hierarchy and its Awake, Start and Update don't run.
        var root = new GameObject("Prefabs");
        root.SetActive(false);
        prefabs = root.transform;

        // Pickups and effects.
        Coin coin = Pickup<Coin>("Coin");
        // Coin and health are both Drop subclasses, so the same objects serve as enemy drops and
        // chest contents below.
        HealthPickup health = Pickup<HealthPickup>("HealthPickup");
        // One explosion template is shared by all five enemy types.
        var explosion = Obj("DeathExplosion", prefabs).AddComponent<DeathExplosion>();
        explosion.gameObject.AddComponent<ParticleSystem>();
        // The collider's local radius 0.5 under scale 0.2 gives a world radius of 0.1.
        var orb = Obj("Experience", prefabs, 0.2f).AddComponent<Experience>();
        orb.rigid = orb.gameObject.AddComponent<Rigidbody>();
        orb.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
        orb.rend = Visual(orb.gameObject);
        orb.pickupSound = Clip("xp");

        // The cell with its decorations and chest.
        Cell cell = Obj("Cell", prefabs, 1, "Level", 8).AddComponent<Cell>();
        cell.gameObject.AddComponent<BoxCollider>();
        Visual(cell.gameObject);
        // The cell's cube spans -0.5 to 0.5, so each top decoration's position is half its height
        // above 0.5. The crystal at 0.75 with height 0.5 spans 0.5 to 1.0, the mushrooms 0.5 to
        // 0.8 and the spikes 0.5 to 0.7.
        cell.topDecorators = new Decorator[]
        {
            Decoration<Crystal>("Crystal", cell, new Vector3(0, 0.75f, 0), new Vector3(0.3f, 0.5f, 0.3f)),
            Decoration<Mushrooms>("Mushrooms", cell, new Vector3(0, 0.65f, 0), new Vector3(0.4f, 0.3f, 0.4f)),
            Decoration<Spikes>("Spikes", cell, new Vector3(0, 0.6f, 0), new Vector3(0.5f, 0.2f, 0.5f)),
        };
        // Mirrored below the cell: 0.5 tall at -0.75, this crystal spans -1.0 to -0.5.
        cell.bottomDecorators = new Decorator[] { Decoration<Crystal>("Crystal", cell, new Vector3(0, -0.75f, 0), new Vector3(0.3f, 0.5f, 0.3f)) };
        // The chest is a child of the cell and starts inactive, so each copy of the cell carries
        // its own hidden chest.
        var chest = cell.chest = Obj("Chest", cell.transform).AddComponent<Chest>();
        chest.transform.localPosition = new Vector3(0, 0.7f, 0);
        chest.gameObject.SetActive(false);
        // In cell space the body, 0.4 tall at 0.7, spans 0.5 to 0.9 and rests on the cell's top
        // face.
        chest.chest = Obj("Body", chest.transform, 0.4f).transform;
        chest.lid = Obj("Lid", chest.transform, 0.4f).transform;
        // This overrides the uniform 0.4 scale from Obj: a lid 0.1 tall centred 0.25 up spans 0.2
        // to 0.3 in chest space, so it rests on the body's top at 0.2.
        chest.lid.localPosition = new Vector3(0, 0.25f, 0);
        chest.lid.localScale = new Vector3(0.4f, 0.1f, 0.4f);
        chest.spawnPoint = Obj("Spawn Point", chest.transform).transform;
        chest.spawnPoint.localPosition = new Vector3(0, 0.5f, 0);
        chest.rends = new MeshRenderer[] { Visual(chest.chest.gameObject), Visual(chest.lid.gameObject) };
        chest.lidOpenRotation = new Vector3(-100, 0, 0);
        // The entries reference the prefab objects themselves; the first lists the same coin three
        // times.
        chest.possibleContents = new ChestContents[]
        {
            new ChestContents { contents = new GameObject[] { coin.gameObject, coin.gameObject, coin.gameObject } },
            new ChestContents { contents = new GameObject[] { health.gameObject } },
            new ChestContents { contents = new GameObject[] { coin.gameObject, health.gameObject } },
        };

        // Enemies.
        var drops = new Drop[] { coin, health };
        Bouncer bouncer = Enemy<Bouncer>("Bouncer", explosion, orb, drops);
        Jumper jumper = Enemy<Jumper>("Jumper", explosion, orb, drops);
        jumper.groundedLayerMask = LayerMask.GetMask("Level");
        MeleeEnemy melee = Enemy<MeleeEnemy>("MeleeEnemy", explosion, orb, drops);
        RangedEnemy ranged = Enemy<RangedEnemy>("RangedEnemy", explosion, orb, drops);
        ranged.shootSound = Clip("shoot");
        // The projectile is a gravity-free trigger sphere of world radius 0.5 × 0.3 = 0.15.
        ranged.projectilePrefab = Obj("Projectile", prefabs, 0.3f).AddComponent<Projectile>();
        Visual(ranged.projectilePrefab.gameObject);
        ranged.projectilePrefab.gameObject.AddComponent<SphereCollider>().isTrigger = true;
        ranged.projectilePrefab.gameObject.AddComponent<Rigidbody>().useGravity = false;
        EnemySpawner spawner = Enemy<EnemySpawner>("Enemy Spawner", explosion, orb, drops);
        spawner.particleSystem = spawner.gameObject.AddComponent<ParticleSystem>();
        // The same array goes to every level prefab below.
        var enemies = new Enemy[] { bouncer, jumper, melee, ranged, spawner };

        var exit = Obj("Exit", prefabs).AddComponent<Exit>();
        var trigger = exit.gameObject.AddComponent<SphereCollider>();
        trigger.isTrigger = true;
        trigger.radius = 1;
        exit.gameObject.AddComponent<ParticleSystem>();
        exit.rend = Visual(exit.gameObject);
        exit.exitSound = Clip("exit");

        // Levels: small enough that a sector generates in a few seconds, with enough enemies (3 or more, mostly) that
        // the exit is not made at once. Caves needs size > maxRoomSize + 4.
        Cave cave = LevelPrefab<Cave>("Cave", new IntVector3(20, 12, 20), enemies, 0.015f, exit);
        cave.cellPrefab = cell;
        // Here size 18 is greater than maxRoomSize 10 + 4 = 14, as Caves requires.
        Caves caves = LevelPrefab<Caves>("Caves", new IntVector3(18, 18, 18), enemies, 0.6f, exit);
        caves.cellPrefab = cell;
        caves.maxRooms = 8;
        caves.minRoomSize = 6;
        caves.maxRoomSize = 10;
        caves.maxEnemiesPerRoom = 3;
        Islands islands = LevelPrefab<Islands>("Islands", new IntVector3(30, 4, 30), enemies, 0.02f, exit);
        islands.cellPrefab = cell;
        // The maze's own size is zero; its grid values sit on chunkPrefab instead, at 7 × 7 × 7
        // cells per chunk with numChunks of 6.
        Maze maze = LevelPrefab<Maze>("Maze", new IntVector3(0, 0, 0), enemies, 0.5f, exit);
        maze.chunkPrefab = Obj("Chunk", prefabs).AddComponent<Chunk>();
        maze.chunkPrefab.cellPrefab = cell;
        maze.chunkPrefab.size = new IntVector3(7, 7, 7);
        // Visual gives the chunk a renderer and a fresh material, and that material is shared into
        // the chunk's material field.
        maze.chunkPrefab.material = Visual(maze.chunkPrefab.gameObject).sharedMaterial;
        maze.numChunks = 6;

        // Weapons: each with its own hit indicator and laser prefabs.
        var weapons = new Dictionary<string, Weapon>
        {
            ["machinegun"] = WeaponPrefab<MachineGun>("MachineGun", 1, 10, 0.1f, 30),
            ["shotgun"] = WeaponPrefab<Shotgun>("Shotgun", 6, 15, 0.6f, 15),
            ["railgun"] = WeaponPrefab<Railgun>("Railgun", 5, 8, 1, 50),
            ["rocketlauncher"] = WeaponPrefab<RocketLauncher>("RocketLauncher", 0, 12, 0.8f, 50),
        };
        ((RocketLauncher)weapons["rocketlauncher"]).projectilePrefab = Rocket();

        // The death screen template stays under the inactive root; DeathScreen.Start fills its
        // Text with the sector and score once an active copy starts.
        var deathScreen = Obj("DeathScreen", prefabs).AddComponent<DeathScreen>();
        deathScreen.text = deathScreen.gameObject.AddComponent<Text>();

        // The scene.
        var scene = new List<GameObject>();
        Root("InControl", scene).AddComponent<InControlManager>();
        Root("Rumble Manager", scene).AddComponent<RumbleManager>();
        GameObject sky = Root("Skybox", scene);
        var animator = sky.AddComponent<SkyboxAnimator>();
        animator.skybox = sky.AddComponent<Skybox>();
        animator.skybox.material = new Material(Shader.Find("Skybox/Procedural"));

        GameObject hud = Root("HUD", scene);
        // The player is tagged "Player" and put on layer 9, which Helix's ground ray and each
        // weapon's layerMask leave out, so its own sphere is neither ground nor a target.
        GameObject body = Root("Player", scene, "Player", 9);
        Player player = body.AddComponent<Player>();
        player.helix = body.AddComponent<Helix>();
        player.rigid = body.AddComponent<Rigidbody>();
        // Radius 0.5 fits Helix's default groundDistance of 0.6: the radius plus a 0.1 margin.
        body.AddComponent<SphereCollider>().radius = 0.5f;
        // The "MainCamera" tag makes this what Camera.main returns, and AudioManager plays flat
        // sounds at its position.
        GameObject camObj = Obj("Main Camera", body.transform, 1, "MainCamera");
        camObj.transform.localPosition = new Vector3(0, 0.5f, 0);
        player.helix.cameraTransform = camObj.transform;
        player.cam = camObj.AddComponent<Camera>();
        camObj.AddComponent<HelixMouseLook>().characterBody = body.transform;
        player.mainDigitalGlitch = camObj.AddComponent<DigitalGlitch>();
        player.mainAnalogGlitch = camObj.AddComponent<AnalogGlitch>();
        player.lowPassFilter = camObj.AddComponent<AudioLowPassFilter>();
        GameObject weaponCam = Obj("Weapon Camera", camObj.transform);
        player.weaponCam = weaponCam.AddComponent<Camera>();
        player.weaponDigitalGlitch = weaponCam.AddComponent<DigitalGlitch>();
        player.weaponAnalogGlitch = weaponCam.AddComponent<AnalogGlitch>();
        // Program prints every non-empty Text after each input line, so these HUD fields make up
        // its output.
        player.healthIndicator = Obj("Health", hud.transform).AddComponent<Text>();
        player.sectorIndicator = Obj("Sector", hud.transform).AddComponent<Text>();
        player.levelIndicator = Obj("Level", hud.transform).AddComponent<Text>();
        player.moneyIndicator = Obj("Money", hud.transform).AddComponent<Text>();
        player.jumpIndicator = Obj("Jumps", hud.transform).AddComponent<Text>();
        player.hitTintImage = Obj("Hit Tint", hud.transform).AddComponent<Image>();
        player.deathScreenPrefab = deathScreen;
        player.hitSound = Clip("hit");
        // A curve with a single key evaluates to 10 at every time. The two-key timeScale curve is
        // flat at 1.
        player.healthScaling = new AnimationCurve(new Keyframe(0, 10));
        player.timeScale = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));

        GameManager manager = Root("Game Manager", scene).AddComponent<GameManager>();
        manager.levelPrefabs = new Level[] { cave, caves, islands, maze };
        // A name outside Weapons throws KeyNotFoundException here; Program checks the name before
        // calling Build.
        manager.weapon = weapons[weapon];
        manager.player = player;

        // Roots wake in list order, from InControl to Game Manager, and Start runs on each only
        // after all are active.
        foreach (GameObject g in scene) g.SetActive(true);
        return manager;
    }

    /// <summary>The prefab of that name (e.g. "Cell", "Bouncer", "Enemy Spawner", "Exit", "Coin") from the last Build.</summary>
    public static GameObject Prefab(string name)
    {
        // Only direct children are searched and the first match wins. "Crystal Chunk" exists
        // twice, and "HitIndicator" and "WeaponLaser" once per weapon, so those names return the
        // first made. The method returns null when no child matches.
        for (int i = 0; i < prefabs.childCount; i++)
            if (prefabs.GetChild(i).name == name) return prefabs.GetChild(i).gameObject;
        return null;
    }

    /// <summary>A new object under parent (at its origin), scaled, tagged and layered.</summary>
    static GameObject Obj(string name, Transform parent, float scale = 1, string tag = "Untagged", int layer = 0)
    {
        var g = new GameObject(name) { tag = tag, layer = layer };
        // The local pose is reset after parenting, so the values are relative to the parent
        // whatever the object's world pose was; a null parent makes a scene root.
        g.transform.SetParent(parent);
        g.transform.localPosition = Vector3.zero;
        g.transform.localRotation = Quaternion.identity;
        g.transform.localScale = new Vector3(scale, scale, scale);
        return g;
    }

    /// <summary>A scene root, inactive until Build has wired everything.</summary>
    static GameObject Root(string name, List<GameObject> scene, string tag = "Untagged", int layer = 0)
    {
        GameObject g = Obj(name, null, 1, tag, layer);
        g.SetActive(false);
        scene.Add(g);
        return g;
    }

    /// <summary>The cube mesh and a plain material of its own.</summary>
    static MeshRenderer Visual(GameObject g)
    {
        // Every renderer shares the one cube mesh but gets its own new Standard material.
        g.AddComponent<MeshFilter>().sharedMesh = cube;
        var r = g.AddComponent<MeshRenderer>();
        r.sharedMaterial = new Material(Shader.Find("Standard"));
        return r;
    }

    /// <summary>
    /// 4410 mono samples at 44100 Hz make a 0.1 s clip; AudioManager destroys its source after
    /// length / pitch, about 0.111 s at pitch 0.9.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 4410, 1, 44100, false);

    static T Pickup<T>(string name) where T : Drop, new()
    {
        // The Rigidbody keeps gravity and the collider is solid; radius 0.5 under scale 0.3 is
        // 0.15 in world space.
        var d = Obj(name, prefabs, 0.3f).AddComponent<T>();
        d.gameObject.AddComponent<Rigidbody>();
        d.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
        Visual(d.gameObject);
        d.pickupSound = Clip(name);
        return d;
    }

    /// <summary>An inactive decoration on the cell, with its chunk prefab and a collider for weapons to hit.</summary>
    static T Decoration<T>(string name, Cell cell, Vector3 position, Vector3 scale) where T : Decorator, new()
    {
        var d = Obj(name, cell.transform, 1, "Decoration").AddComponent<T>();
        d.transform.localPosition = position;
        d.transform.localScale = scale;
        d.rend = Visual(d.gameObject);
        d.gameObject.AddComponent<BoxCollider>();
        // The chunk template goes under the prefabs root on layer 11, the bodies layer left out of
        // weapon masks, rather than under the cell.
        GameObject chunk = Obj(name + " Chunk", prefabs, 1, "Untagged", 11);
        Visual(chunk);
        chunk.AddComponent<BoxCollider>();
        chunk.AddComponent<Rigidbody>();
        d.chunkPrefab = chunk;
        d.gameObject.SetActive(false);
        return d;
    }

    static T Enemy<T>(string name, DeathExplosion explosion, Experience orb, Drop[] drops) where T : Enemy, new()
    {
        var e = Obj(name, prefabs).AddComponent<T>();
        e.rigid = e.gameObject.AddComponent<Rigidbody>();
        e.gameObject.AddComponent<SphereCollider>().radius = 0.5f;
        // The 0.8-scaled graphics cube fits inside the collider sphere of diameter 1.
        GameObject graphics = Obj("Graphics", e.transform, 0.8f);
        e.graphics = graphics.transform;
        e.rend = Visual(graphics);
        e.deathExplosionPrefab = explosion;
        e.experiencePrefab = orb;
        e.possibleDrops = drops;
        e.deathSound = Clip(name + " death");
        return e;
    }

    static T LevelPrefab<T>(string name, IntVector3 size, Enemy[] enemies, float chance, Exit exit) where T : Level, new()
    {
        var l = Obj(name, prefabs).AddComponent<T>();
        l.size = size;
        l.enemyPrefabs = enemies;
        l.enemyChance = chance;
        l.exitPrefab = exit;
        // Every level gets the same chest range of 1 to 3.
        l.minChests = 1;
        l.maxChests = 3;
        return l;
    }

    /// <summary>The weapon as the weapon camera holds it, with its muzzle, hit indicator, laser and line.</summary>
    static T WeaponPrefab<T>(string name, float damage, int health, float delay, float range) where T : Weapon, new()
    {
        var w = Obj(name, prefabs, 0.1f).AddComponent<T>();
        // The pose Weapon's defaults assume (startRot 270, startZ 0.8; Player.OnDisable's Reset puts it there before
        // Weapon.Start): local up faces back, so the rocket's spawn point (local up 2.5) lies 0.25 behind the weapon,
        // still clear of the player's sphere, and the muzzle 0.5 in front.
        w.transform.localPosition = new Vector3(0.35f, -0.3f, 0.8f);
        w.transform.localRotation = Quaternion.Euler(270, 0, 0);
        Visual(w.gameObject);
        w.muzzlePoint = Obj("Muzzle Point", w.transform).transform;
        w.muzzlePoint.localPosition = new Vector3(0, -5, 0);
        // Each weapon gets its own hit indicator and laser templates, made under the prefabs root
        // rather than under the weapon.
        w.hitIndicatorPrefab = Obj("HitIndicator", prefabs).AddComponent<HitIndicator>();
        w.hitIndicatorPrefab.particleSys = w.hitIndicatorPrefab.gameObject.AddComponent<ParticleSystem>();
        w.laserPrefab = Obj("WeaponLaser", prefabs).AddComponent<WeaponLaser>();
        w.laserPrefab.lineRenderer = w.laserPrefab.gameObject.AddComponent<LineRenderer>();
        w.laserPrefab.lineRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
        w.lineRenderer = w.gameObject.AddComponent<LineRenderer>();
        w.lineRenderer.sharedMaterial = new Material(Shader.Find("Standard"));
        // 1 << 9 is 512 and 1 << 11 is 2048; OR gives 2560, and the complement keeps every layer
        // except player and bodies.
        w.layerMask = ~((1 << 9) | (1 << 11));
        w.damage = damage;
        w.health = health;
        w.delay = delay;
        w.range = range;
        w.sound = Clip(name);
        w.rumbleIntensity = 0.5f;
        return w;
    }

    /// <summary>
    /// The launcher's rocket: no gravity, a collider, graphics and explosion children. Scaled 10 so that, under the
    /// launcher's 0.1, it is made at world scale 1.
    /// </summary>
    static Rocket Rocket()
    {
        // On layer 9, like the player, the rocket is skipped by weapon masks and Helix's ground
        // ray.
        var r = Obj("Rocket", prefabs, 10, "Untagged", 9).AddComponent<Rocket>();
        r.rigid = r.gameObject.AddComponent<Rigidbody>();
        r.rigid.useGravity = false;
        r.rigid.mass = 0.1f;
        r.collide = r.gameObject.AddComponent<SphereCollider>();
        r.collide.radius = 0.1f;
        r.hitRadius = 3;
        r.particleSys = r.gameObject.AddComponent<ParticleSystem>();
        r.graphics = Obj("Graphics", r.transform, 0.3f);
        r.rend = Visual(r.graphics);
        r.explosion = Obj("Explosion", r.transform);
        r.explosion.AddComponent<ParticleSystem>();
        // The explosion child starts inactive.
        r.explosion.SetActive(false);
        return r;
    }
}
