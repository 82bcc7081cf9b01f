/*
 * Tests sector start, generation of the Cave, Caves, Islands and Maze levels, the exit, chests and
 * decorations. Each test rebuilds the world with Scene.Start and looks only at components parented
 * under the current Level, via In. Cells are then placed in a grid indexed by their integer
 * position so neighbours can be checked. Next drives GameManager's NextLevel coroutine and polls
 * frames until a new level is generated and the player is active again. Some tests recompute what
 * generation should give, such as Cave's rock from Perlin noise, or Caves' rooms read through
 * reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gallanix;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// Start, levels, exit, chests and decorations, then the rules they rest on.
public class LevelTests
{
    // Steps in Direction's order: Up, Down, Left, Right, Forward, Back.
    static readonly int[][] D = { new[] { 0, 1, 0 }, new[] { 0, -1, 0 }, new[] { -1, 0, 0 }, new[] { 1, 0, 0 }, new[] { 0, 0, 1 }, new[] { 0, 0, -1 } };
    /// <summary>
    /// Exit property names on Chunk, in the same order as D, so index i pairs a step with the face
    /// it leaves through.
    /// </summary>
    static readonly string[] Faces = { "topExit", "bottomExit", "leftExit", "rightExit", "frontExit", "backExit" };

    /// <summary>
    /// Walks up the parents until it reaches the current level's root, or returns false at the
    /// scene root.
    /// </summary>
    static bool Under(Transform t) => t != null && (t == Level.level.transform || Under(t.parent));
    static List<T> In<T>() where T : Component => Host.FindAll<T>().Where(c => Under(c.transform)).ToList();

    static Cell[,,] Grid()
    {
        // The grid is sized to the level, and each cell lands at its own integer position.
        var g = new Cell[Level.level.size.x, Level.level.size.y, Level.level.size.z];
        In<Cell>().ForEach(c => g[c.position.x, c.position.y, c.position.z] = c);
        return g;
    }

    /// <summary>
    /// Math.Round on the widened float rounds halves to even, e.g. 2.5 gives 2 and 3.5 gives 4.
    /// </summary>
    static int R(float f) => (int)Math.Round(f);
    /// <summary>
    /// World coordinates are used directly as grid indices, which assumes unit cells starting at
    /// the origin.
    /// </summary>
    static Cell At(Cell[,,] g, Vector3 v) => g[R(v.x), R(v.y), R(v.z)];
    static Cell Of(Component c) => c.transform.parent.GetComponent<Cell>();
    /// <summary>
    /// True when the cell is solid and the cell dy above it is empty. dy = -1 checks the cell
    /// below, for hanging decorations.
    /// </summary>
    static bool OpenAbove(Cell[,,] g, Cell c, int dy = 1) => c.active && !g[c.position.x, c.position.y + dy, c.position.z].active;
    /// <summary>
    /// Neighbours are not bounds-checked; callers rely on &amp;&amp; and || short-circuits so that
    /// only interior cells reach this.
    /// </summary>
    static IEnumerable<IntVector3> Nb(IntVector3 p) => D.Select(d => new IntVector3(p.x + d[0], p.y + d[1], p.z + d[2]));
    /// <summary>
    /// Rotations are compared by where they send forward, so Euler triples that differ but give the
    /// same facing count as equal.
    /// </summary>
    static bool Same(Quaternion a, Quaternion b) => Vector3.Distance(a * Vector3.forward, b * Vector3.forward) < 1e-3f;
    static string[] Hud => Scene.Hud.Split('\n');
    static string Health => Hud.First(l => l.StartsWith("health:"));
    static Transform Me => Player.player.transform;

    // Starts the next sector as Exit does (then runs right after ChangeLevel's first step), or just awaits it.
    static Level Next(Action then = null, bool start = true)
    {
        Level old = Level.level;
        // start is false when something else, such as Exit, has already begun NextLevel.
        if (start) GameManager.manager.StartCoroutine(GameManager.manager.NextLevel());
        // StartCoroutine runs NextLevel up to its first yield before returning, so then runs right
        // after that first step.
        then?.Invoke();
        // The cast to object compares references and bypasses Unity's == overload, which treats a
        // destroyed level as null.
        Func<bool> ready = () => (object)Level.level != old && Level.level.generated && Player.player.gameObject.activeSelf;
        for (int i = 0; i < 3000 && !ready(); i++) Host.RunFrames(1);
        Assert.True(ready());
        return Level.level;
    }

    static void KillTo(int n)
    {
        // enemyCount is read before each kill, so damage stops once it is down to n.
        foreach (Enemy e in In<Enemy>()) if (Level.level.enemyCount > n) e.TakeDamage(1000);
        Scene.Frames(3);
    }

    [Fact]
    public void StartRunGivesWeaponHealthAndHud()
    {
        foreach (var (w, hp, type) in new[] { ("shotgun", 15, typeof(Shotgun)), ("railgun", 8, typeof(Railgun)), ("rocketlauncher", 12, typeof(RocketLauncher)), ("machinegun", 10, typeof(MachineGun)) })
        {
            var m = Scene.Start(w, seed: 2);
            Player p = Player.player;
            Assert.IsType(type, p.weapon);
            // The first key of healthScaling must equal the weapon's starting health.
            Assert.True(p.weapon.transform.parent == p.weaponCam.transform && p.maxHealth == hp && p.healthScaling.keys[0].value == hp && GameManager.sector == 1);
            Assert.Contains(m.levelPrefabs, l => l.name == GameManager.sectorName && l.GetType() == Level.level.GetType());
            Assert.Equal(Level.level.GetStart(), p.transform.position);
            Scene.Frames(1);
            // Each expected line must appear among the HUD lines; other lines may be present too.
            Assert.Subset(Hud.ToHashSet(), new[] { $"health: {hp}/{hp}", $"{GameManager.sectorName} (sector 1) // score: 0", "level: 0", "[**]" }.ToHashSet());
        }
    }

    [Fact]
    public void CaveEnclosedHidesRockStartsInOpenAir()
    {
        // Sector 2 from a fresh seed, so the noise tells the rock: the reseed's draws are the level, then the offset.
        Scene.Start(level: "Cave");
        Object.Destroy(Level.level.gameObject);
        Scene.Frames(1);
        // The reseed runs before generation draws anything, so the noise offset can be recomputed
        // below.
        var cave = (Cave)Next(() => Nyx.Initialize(3));
        var r = new System.Random(3);
        r.NextDouble();
        // The second draw of System.Random(3), scaled to the range -100 to 100, reproduces the
        // noise offset.
        float off = (float)r.NextDouble() * 200f - 100f;
        IntVector3 s = cave.size;
        Cell[,,] g = Grid();
        Func<IntVector3, bool> edge = p => p.x == 0 || p.y == 0 || p.z == 0 || p.x == s.x - 1 || p.y == s.y - 1 || p.z == s.z - 1;
        // The outer shell is always rock; inside it, a cell is rock where noise at position / 10
        // falls below the threshold.
        Func<IntVector3, bool> rock = p => edge(p) || Noise.Perlin3D((p.x + off) / 10f, (p.y + off) / 10f, (p.z + off) / 10f, 1f) < cave.threshold;
        // Air needs the cell and all six of its neighbours empty; an edge cell is already rock, so
        // Nb never leaves the grid.
        Func<Vector3, bool> air = v => !rock(At(g, v).position) && !Nb(At(g, v).position).Any(rock);
        foreach (Cell c in g)
        {
            // Enclosed rock is hidden (no renderer or collider) yet solid; exposed rock is shown.
            bool shown = rock(c.position) && (edge(c.position) || !Nb(c.position).All(rock));
            Assert.True(rock(c.position) == c.active && shown == c.GetComponent<MeshRenderer>().enabled && shown == c.GetComponent<BoxCollider>().enabled);
        }
        var enemies = In<Enemy>();
        Assert.True(enemies.Count > 0 && enemies.Count == cave.enemyCount);
        Assert.All(enemies, e => Assert.True(air(e.transform.position)));
        // At least one decorator hangs below its cell, and each one needs an empty cell on the
        // side it faces.
        Assert.Contains(In<Decorator>(), d => d.transform.localPosition.y < 0);
        Assert.All(In<Decorator>(), d => Assert.True(OpenAbove(g, Of(d), d.transform.localPosition.y > 0 ? 1 : -1)));
        Assert.NotEmpty(In<Chest>());
        Assert.All(In<Chest>(), ch => Assert.True(OpenAbove(g, Of(ch)) && !Of(ch).hasTopDecorator));
        // GetStart is called 100 times, and every result must be in air.
        Assert.True(air(Me.position) && Enumerable.Range(0, 100).All(i => air(cave.GetStart())));
    }

    [Fact]
    public void CavesCarvesRoomsWithAConnectedExit()
    {
        Scene.Start(level: "Caves");
        Cell[,,] g = Grid();
        // Any cell with a coordinate below 2 stays solid, leaving a two-cell wall on the low
        // sides.
        Assert.All(g.Cast<Cell>().Where(c => c.position.x < 2 || c.position.y < 2 || c.position.z < 2), c => Assert.True(c.active));
        Assert.False(At(g, Me.position).active);
        var enemies = In<Enemy>();
        Assert.True(enemies.Count > 0 && enemies.Count == Level.level.enemyCount);
        Assert.All(enemies, e => Assert.False(At(g, e.transform.position).active));
        Assert.NotEmpty(In<Decorator>());
        Assert.All(In<Decorator>(), d => Assert.True(d.transform.localPosition.y > 0 && OpenAbove(g, Of(d))));
        Cell exit = At(g, In<Exit>().Single().transform.position);
        // The exit's cell is empty and its name ends in [Connected].
        Assert.True(!exit.active && exit.name.EndsWith("[Connected]"));
    }

    [Fact]
    public void IslandsLiftLandHoldEnemiesResetFalls()
    {
        Scene.Start(level: "Islands");
        IntVector3 s = Level.level.size;
        List<Cell> cells = In<Cell>(), land = cells.Where(c => c.active).ToList();
        // Lifted in layers of 5 (plus noise within 1), or left at 0.
        Assert.Contains(cells, c => c.transform.position.y > 4);
        // Each height lies within 1 of a multiple of 5, e.g. y 11 gives 11 - 5 × 2 = 1.
        Assert.All(cells, c => Assert.InRange(c.transform.position.y - 5 * R(c.transform.position.y / 5), -1, 1));
        var enemies = In<Enemy>();
        Assert.Equal(Level.level.enemyCount, enemies.Count);
        // Each enemy stands exactly one unit above a land cell.
        Assert.All(enemies, e => Assert.Contains(land, c => c.transform.position + Vector3.up == e.transform.position));
        Assert.NotEmpty(In<Chest>());
        Assert.All(In<Decorator>().Concat<Component>(In<Chest>()), d => Assert.True(Of(d).active));
        Assert.Single(In<Exit>());

        Vector3 start = Me.position;
        Scene.Frames(60);
        // The enemy is thrown outside the level and the player far below it, to check that both
        // are brought back.
        enemies[0].transform.position = new Vector3(-10, 60, s.z + 10);
        Me.position = new Vector3(start.x, -25, start.z);
        Scene.Frames(10);
        Vector3 e0 = enemies[0].transform.position, back = Me.position;
        // The enemy ends up inside the bounds, with up to 5 units of headroom above. The player is
        // returned just below the start height at the same x.
        Assert.True(e0.x >= 0 && e0.z <= s.z && e0.y <= s.y + 5 && back.y > start.y - 2 && back.y <= start.y && back.x == start.x);
        // The fall costs one point of health.
        Assert.Equal("health: 9/10", Health);
    }

    [Fact]
    public void MazeChunksAlongAPathWithFacingExits()
    {
        Scene.Start(level: "Maze", seed: 3); // the path steps left, forward, left, back, down (its first step once went down)
        var chunks = In<Chunk>();
        Assert.InRange(chunks.Count, 2, ((Maze)Level.level).numChunks);
        // Each link is listed at both ends, so n chunks joined along a path give 2 × (n - 1)
        // entries.
        Assert.Equal(2 * (chunks.Count - 1), chunks.Sum(c => c.connectedTo.Count));
        foreach (Chunk c in chunks)
        {
            IntVector3 s = c.size, p = c.position;
            Assert.Equal(new Vector3(p.x * s.x, p.y * s.y, p.z * s.z), c.transform.position);
            for (int i = 0; i < 6; i++)
            {
                int[] d = D[i];
                bool linked = c.connectedTo.Any(o => o.position.x == p.x + d[0] && o.position.y == p.y + d[1] && o.position.z == p.z + d[2]);
                // A linked direction must set its face property and clear the cell at that face's
                // centre, e.g. with size 11 the index is 0, 5 or 10 for steps of -1, 0 or 1.
                Assert.True(linked == (bool)typeof(Chunk).GetProperty(Faces[i]).GetValue(c) && linked != c.cells[s.x / 2 * (1 + d[0]), s.y / 2 * (1 + d[1]), s.z / 2 * (1 + d[2])].isActive);
            }
            var solid = c.cells.Cast<Cell>().Where(x => x.isActive).ToList();
            // The chunk's combined mesh has 8 vertices per solid cell, and the cells' own
            // renderers are off.
            Assert.Equal(8 * solid.Count, c.GetComponent<MeshFilter>().mesh.vertices.Length);
            Assert.True(c.GetComponent<MeshRenderer>().enabled && solid.All(x => !x.GetComponent<MeshRenderer>().enabled));
            Assert.Equal(GameSettings.levelColor, c.GetComponent<MeshRenderer>().sharedMaterial.color);
        }
        Assert.True(In<Decorator>().Count > 0 && In<Chest>().Count > 0 && chunks[0].connectedTo.Count == 1);
        Assert.Equal(chunks[0].floorCenter.transform.position, Me.position);
        IntVector3 f = chunks[0].floorCenter.position;
        // The floor cell under floorCenter must be solid.
        Assert.True(chunks[0].cells[f.x, 0, f.z].isActive);
        Scene.Frames(60);
        Vector3 me = Me.position - chunks[0].transform.position;
        // After 60 frames the player is still strictly inside the first chunk.
        Assert.True(me.x > 0 && me.y > 0 && me.z > 0 && me.x < chunks[0].size.x && me.y < chunks[0].size.y && me.z < chunks[0].size.z);
    }

    [Fact]
    public void ExitMadeOnceNearPlayerLeadsToNextSector()
    {
        Scene.Start(level: "Islands");
        Level lv = Level.level;
        Player p = Player.player;
        Scene.Frames(30);
        KillTo(3);
        // Three enemies left is not few enough for an exit, but two is, and later kills keep the
        // same exit.
        Assert.True(lv.exit == null);
        KillTo(2);
        Exit first = lv.exit;
        KillTo(0);
        Assert.True(lv.exit == first);
        lv.MakeExit();
        Scene.Frames(1);
        // A second MakeExit replaces the first, which is gone a frame later.
        Assert.True(first == null);
        Vector3 exit = lv.exit.transform.position;
        // The exit lies at the empty cell nearest the player.
        Assert.Equal(In<Cell>().Where(c => !c.active).Min(c => Vector3.Distance(c.transform.position, Player.position)), Vector3.Distance(exit, Player.position), 3);

        GameObject coin = Object.Instantiate(SceneBuilder.Prefab("Coin"), exit + Vector3.up * 8, Quaternion.identity, lv.transform);
        Me.position = exit;
        Scene.Frames(20);
        // Standing on the open exit makes the player immune, turns off movement and gravity, and
        // holds the player on the exit.
        Assert.True(Exit.exitOpen && !p.canTakeDamage && !p.helix.enabled && !p.rigid.useGravity && Vector3.Distance(Me.position, exit) < 0.01f);
        Assert.All(In<Chest>(), c => Assert.True(Same(Quaternion.Euler(c.lidOpenRotation), c.lid.localRotation)));
        // The coin placed 8 units above is either collected or pulled within 3 units.
        Assert.True(!coin.activeSelf || Vector3.Distance(coin.transform.position, exit) < 3);
        string health = Health;
        p.TakeDamage(3);
        // Damage taken while the exit is open changes nothing.
        Assert.Equal(health, Health);

        // Exit has already started NextLevel, so Next only waits for it.
        Next(null, false);
        // The new start is two units above a solid cell.
        Assert.Contains(In<Cell>(), c => c.active && c.transform.position + Vector3.up * 2 == Me.position);
        Assert.True(!Exit.exitOpen && p.helix.enabled && p.rigid.useGravity);
        Scene.Frames(2);
        Assert.Contains($"Islands (sector 2) // score: {GameManager.score}", Hud);
    }

    [Fact]
    public void ChestOpensNearPlayerWithOneContentSet()
    {
        Scene.Start(level: "Islands");
        Transform lv = Level.level.transform;
        Chest chest = In<Chest>()[0];
        // Names of the Drop components directly under the level, sorted and joined, so the set can
        // be compared as a string.
        Func<string> drops = () => string.Join(",", Enumerable.Range(0, lv.childCount).Select(i => lv.GetChild(i).GetComponent<Drop>()).Where(d => d != null).Select(d => d.GetType().Name).OrderBy(n => n));
        Scene.Frames(2);
        Assert.Equal("", drops());
        // The offset puts the player close enough to the chest to open it.
        Me.position = chest.transform.position + new Vector3(0.25f, 0.4f, 0);
        for (int i = 0; i < 60 && drops() == ""; i++) Host.RunFrames(1);
        string set = drops();
        // The chest gives three coins, a health pickup, or one of each.
        Assert.Contains(set, new[] { "Coin,Coin,Coin", "HealthPickup", "Coin,HealthPickup" });
        Assert.True(Same(Quaternion.Euler(chest.lidOpenRotation), chest.lid.localRotation));
        Assert.Equal(180, chest.transform.eulerAngles.y, 1);
        Scene.Frames(30);
        // Thirty more frames add no drops, so the chest gives only one set.
        Assert.Equal(set, drops());
    }

    [Fact]
    public void DecorationsTintTurnSizeAndBreakByChance()
    {
        Scene.Start(level: "Islands");
        Scene.Frames(2);
        var cell = SceneBuilder.Prefab("Cell").GetComponent<Cell>();
        var decos = In<Decorator>();
        foreach (Decorator d in decos)
        {
            Assert.Equal(d is Crystal ? GameSettings.crystalColor : d is Mushrooms ? GameSettings.mushroomColor : GameSettings.spikeColor, d.rend.sharedMaterial.color);
            Vector3 e = d.transform.localRotation.eulerAngles;
            // Growth is this decorator's scale minus the prefab decorator with the same name.
            Vector3 a = d.transform.localScale - cell.topDecorators.Concat(cell.bottomDecorators).First(o => o.name == d.name).transform.localScale;
            // Only yaw may differ from zero, and only in steps of 90°.
            Assert.True(Math.Abs(e.x) + Math.Abs(e.z) + Math.Abs(e.y - 90 * R(e.y / 90)) < 0.01f);
            // Growth is equal on all axes and no larger than sizeRange.
            Assert.True(Math.Abs(a.x - a.y) + Math.Abs(a.x - a.z) < 1e-4f && Math.Abs(a.x) <= d.sizeRange + 1e-4f);
        }
        // All four quarter turns appear among the decorations.
        Assert.Equal(4, decos.Select(d => R(d.transform.localRotation.eulerAngles.y) % 360).Distinct().Count());
        Assert.True(decos.Select(d => d.transform.localScale.y).Distinct().Count() > 10);

        // A failed roll keeps the decoration whole; a sure one breaks it.
        Decorator kept = decos.First(d => d is Crystal), crystal = decos.Last(d => d is Crystal);
        kept.destroyChance = 0;
        crystal.destroyChance = 1;
        kept.Damage();
        crystal.Damage();
        Scene.Frames(1);
        Assert.True(crystal == null && kept != null && kept.gameObject.activeSelf);
        var chunks = In<MeshRenderer>().Where(r => r.name.StartsWith("Crystal Chunk")).ToList();
        // The chunk count lies between minChunks and maxChunks - 1.
        Assert.InRange(chunks.Count, crystal.minChunks, crystal.maxChunks - 1);
        Assert.All(chunks, r => Assert.Equal(GameSettings.crystalColor, r.sharedMaterial.color));
    }

    [Fact]
    public void ChunkExitsOpenOnlyTheirFaceInterior()
    {
        Scene.Start(level: "Maze");
        Chunk c = Object.Instantiate(SceneBuilder.Prefab("Chunk")).GetComponent<Chunk>();
        // A separate chunk is generated so its faces can be set one at a time.
        c.Generate();
        int[] s = { c.size.x, c.size.y, c.size.z };
        var open = new bool[6];
        // The first pass opens faces one by one. open only accumulates, so in the second pass
        // setting a face false is expected to leave its cells open.
        foreach (bool v in new[] { true, false })
            for (int f = 0; f < 6; f++)
            {
                typeof(Chunk).GetProperty(Faces[f]).SetValue(c, v);
                open[f] |= v;
                foreach (Cell x in c.cells)
                {
                    int[] p = { x.position.x, x.position.y, x.position.z };
                    // on lists the axes on which the cell lies on a boundary.
                    int[] on = Enumerable.Range(0, 3).Where(a => p[a] == 0 || p[a] == s[a] - 1).ToArray();
                    // Open: the interior, and each opened face's cells that lie on no other face.
                    bool hole = on.Length == 0 || on.Length == 1 && Enumerable.Range(0, 6).Any(o => open[o] && D[o][on[0]] == (p[on[0]] == 0 ? -1 : 1));
                    Assert.True(hole != x.isActive);
                }
            }
    }

    [Fact]
    public void CavesExitIsInFarthestConnectedRoom()
    {
        // Smaller rooms in a wider level: seed 5's last room is unconnected; seed 20's links through later rooms.
        foreach (int seed in new[] { 5, 20 })
        {
            Scene.Start(level: "Maze", seed: seed);
            var caves = SceneBuilder.Prefab("Caves").GetComponent<Caves>();
            (caves.size, caves.minRoomSize, caves.maxRoomSize, caves.maxRooms) = (new IntVector3(24, 11, 24), 3, 6, 5);
            GameManager.manager.levelPrefabs = new Level[] { caves };
            Next();
            // rooms is private to Caves, so reflection reads it from the generated level.
            var rooms = (List<IntCuboid>)typeof(Caves).GetField("rooms", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Level.level);
            var con = new List<IntCuboid> { rooms[0] };
            // Grows the connected set from room 0 by adding intersecting rooms until a pass adds
            // none.
            for (int n = 0; n != con.Count;)
            {
                n = con.Count;
                con.AddRange(rooms.Where(x => !con.Contains(x) && con.Any(c => c.Intersects(x))).ToList());
            }
            Vector3 start = rooms[0].center.Vector3, exit = In<Exit>().Single().transform.position;
            Assert.Contains(con, x => x.center.Vector3 == exit);
            // The exit is at the connected room whose centre lies farthest from the start room's
            // centre.
            Assert.Equal(con.Max(x => Vector3.Distance(x.center.Vector3, start)), Vector3.Distance(exit, start), 3);
        }
    }
}
