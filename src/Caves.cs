/*
 * Carves a room-based level out of a solid 3D grid: intMap holds 1 for rock and 0 for open space,
 * random cuboid rooms are cut into it, and the result becomes Cell instances in map. Starting from
 * the first room, rooms join a connected set through repeated overlap checks. The connected room
 * whose centre lies farthest from the start room's centre gets the exit. Enemies go into rooms
 * other than the first, top decorators onto rock with open space above, and GetStart returns the
 * start room's centre. Generate yields between steps and must finish before GetStart or MakeExit
 * reads its fields.
 */
using System.Collections.Generic;
using System.Collections;
using Gallanix;
using System.Linq;
using UnityEngine;

public class Caves : Level
{
    public Cell cellPrefab;

    Cell[,,] map;
    /// <summary>
    /// Working layout with 1 for rock and 0 for open space; MakeRoom and MoveRoom edit it before
    /// any Cell exists.
    /// </summary>
    int[,,] intMap;
    /// <summary>
    /// Every carved room in creation order; index 0 becomes the start room.
    /// </summary>
    List<IntCuboid> rooms;
    IntCuboid startRoom;
    IntCuboid exitRoom;

    /// <summary>
    /// Exactly this many rooms are carved, and none is rejected for overlapping another, so
    /// overlapping rooms merge into larger spaces.
    /// </summary>
    public int maxRooms = 30;
    public int minRoomSize = 8;
    public int maxRoomSize = 15;
    public int solverIterations = 3;
    /// <summary>
    /// Number of further spawn rolls made in a room that passes its first roll.
    /// </summary>
    public int maxEnemiesPerRoom = 2;

    public delegate IntVector3 MakeTunnel(IntVector3 s, IntVector3 e);

    public float decoratorThreshold = -0.25f;

    public float maxExitDistance = 15;

    /// <summary>
    /// Sets every cell in the half-open range [x1, x2) × [y1, y2) × [z1, z2) to open and skips any
    /// part outside the grid, so a room may extend past the edges.
    /// </summary>
    void MakeRoom(IntCuboid room)
    {
        for (int x = room.x1; x < room.x2; x++)
        {
            for (int y = room.y1; y < room.y2; y++)
            {
                for (int z = room.z1; z < room.z2; z++)
                {
                    if (x >= 0 && x < size.x && y >= 0 && y < size.y && z >= 0 && z < size.z)
                    {
                        intMap[x, y, z] = 0;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refills the room's current volume with rock, shifts all six bounds by direction, then carves
    /// the new volume; carving last keeps the overlap of the old and new positions open. The refill
    /// also turns back to rock any cells another room shares with the old volume.
    /// </summary>
    void MoveRoom(IntCuboid room, IntVector3 direction)
    {
        for (int x = room.x1; x < room.x2; x++)
        {
            for (int y = room.y1; y < room.y2; y++)
            {
                for (int z = room.z1; z < room.z2; z++)
                {
                    intMap[x, y, z] = 1;
                }
            }
        }

        room.x1 += direction.x;
        room.y1 += direction.y;
        room.z1 += direction.z;
        room.x2 += direction.x;
        room.y2 += direction.y;
        room.z2 += direction.z;

        MakeRoom(room);
    }

    /// <summary>
    /// Returns the centre of rooms[0], which was carved open.
    /// </summary>
    public override Vector3 GetStart()
    {
        return startRoom.center.Vector3;
    }

    /// <summary>
    /// Uses the same rule as the cave level: open cells within maxExitDistance of the player with
    /// no rock neighbour are collected and one is chosen.
    /// </summary>
    public override void MakeExit()
    {
        base.MakeExit();

        List<Vector3> exitLocations = new List<Vector3>();

        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                for (int z = 0; z < size.z; z++)
                {
                    if (!map[x, y, z].isActive && Vector3.Distance(map[x, y, z].transform.position, Player.position) <= maxExitDistance)
                    {
                        if (!GetNeighbors(map[x, y, z]).Any(o => o.isActive))
                        {
                            exitLocations.Add(map[x, y, z].transform.position);
                        }
                    }
                }
            }
        }

        exit = Instantiate(exitPrefab, Nyx.Choice(exitLocations), Quaternion.identity, transform);
    }

    /// <summary>
    /// Returns up to six face neighbours, leaving out directions that leave the grid.
    /// </summary>
    List<Cell> GetNeighbors(Cell c)
    {
        List<Cell> neighbors = new List<Cell>();
        IntVector3 pos = c.position;
        if (pos.x > 0)
        {
            neighbors.Add(map[pos.x - 1, pos.y, pos.z]);
        }
        if (pos.x < size.x - 1)
        {
            neighbors.Add(map[pos.x + 1, pos.y, pos.z]);
        }
        if (pos.y > 0)
        {
            neighbors.Add(map[pos.x, pos.y - 1, pos.z]);
        }
        if (pos.y < size.y - 1)
        {
            neighbors.Add(map[pos.x, pos.y + 1, pos.z]);
        }
        if (pos.z > 0)
        {
            neighbors.Add(map[pos.x, pos.y, pos.z - 1]);
        }
        if (pos.z < size.z - 1)
        {
            neighbors.Add(map[pos.x, pos.y, pos.z + 1]);
        }
        return neighbors;
    }

    /// <summary>
    /// Reads the active flag of the cell above rather than isActive, and treats the top layer as
    /// covered.
    /// </summary>
    bool HasNeighborOnTop(Cell c)
    {
        IntVector3 pos = c.position;
        if (pos.y < size.y - 1)
        {
            return map[pos.x, pos.y + 1, pos.z].active;
        }
        return true;
    }

    /// <summary>
    /// Mirror of HasNeighborOnTop for the cell below, with the bottom layer counting as covered.
    /// </summary>
    bool HasNeighborOnBottom(Cell c)
    {
        IntVector3 pos = c.position;
        if (pos.y > 0)
        {
            return map[pos.x, pos.y - 1, pos.z].active;
        }
        return true;
    }

    public override IEnumerator Generate(int floor)
    {
        Level.level = this;
        map = new Cell[size.x, size.y, size.z];
        intMap = new int[size.x, size.y, size.z];

        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                for (int z = 0; z < size.z; z++)
                {
                    intMap[x, y, z] = 1;
                }
            }
            // One frame per x slice while the grid is filled with rock.
            yield return null;
        }

        rooms = new List<IntCuboid>();

        for (int i = 0; i < maxRooms; i++)
        {
            int w = Nyx.Range(minRoomSize, maxRoomSize);
            int h = Nyx.Range(minRoomSize, maxRoomSize);
            int d = Nyx.Range(minRoomSize, maxRoomSize);
            // The origin stays 2 from the low face and leaves the room's extent plus 2 before the
            // high face; the range has values only when the grid is larger than the room size plus
            // 4 on that axis.
            int x = Nyx.Range(2, size.x - w - 2);
            int y = Nyx.Range(2, size.y - h - 2);
            int z = Nyx.Range(2, size.z - d - 2);

            IntCuboid newRoom = new IntCuboid(x, y, z, w, h, d);
            MakeRoom(newRoom);

            rooms.Add(newRoom);
            yield return null;
        }

        for (int i = 0; i < solverIterations; i++)
        {
            foreach (IntCuboid room in rooms)
            {

            }
        }

        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                for (int z = 0; z < size.z; z++)
                {
                    map[x, y, z] = Instantiate(cellPrefab, new Vector3(x, y, z), Quaternion.identity, transform);
                    map[x, y, z].position = new IntVector3(x, y, z);

                    // intMap value 1 becomes rock and 0 becomes open space.
                    if (intMap[x, y, z] == 1)
                    {
                        map[x, y, z].isActive = true;
                    }
                    else
                    {
                        map[x, y, z].isActive = false;
                    }
                }
            }
            yield return null;
        }

        // Requires maxRooms to be at least one.
        startRoom = rooms[0];

        List<IntCuboid> connectedRooms = new List<IntCuboid> { startRoom };

        // Passes repeat until no room joins, so a room that only touches a later-added room is found
        // too, and each room is added once.
        for (int n = 0; n != connectedRooms.Count;)
        {
            n = connectedRooms.Count;
            foreach(IntCuboid r in rooms)
            {
                if(!connectedRooms.Contains(r) && connectedRooms.Any(cr => cr.Intersects(r)))
                {
                    connectedRooms.Add(r);
                }
            }
        }

        // The farthest-room search starts at the start room, so if no other room connects, the
        // exit lands in the start room.
        exitRoom = startRoom;

        Debug.LogFormat("Connected rooms: {0}", connectedRooms.Count);

        foreach(IntCuboid r in connectedRooms)
        {
            for (int x = r.x1; x < r.x2; x++)
            {
                for (int y = r.y1; y < r.y2; y++)
                {
                    for (int z = r.z1; z < r.z2; z++)
                    {
                        // Renames cells inside connected rooms so they can be picked out in the
                        // scene hierarchy.
                        map[x, y, z].gameObject.name = string.Format("({0}, {1}, {2}) [Connected]", x, y, z);
                    }
                }
            }

            // The strict comparison keeps the earlier room when two are equally far.
            if(Vector3.Distance(r.center.Vector3, startRoom.center.Vector3) > Vector3.Distance(exitRoom.center.Vector3, startRoom.center.Vector3))
            {
                exitRoom = r;
            }
            yield return null;
        }

        foreach(IntCuboid r in rooms)
        {
            // The first room is skipped so that no enemy spawns where GetStart puts the player.
            if(r != rooms[0])
            {
                // There are two levels of rolls: a room passes one roll against enemyChance, then
                // makes maxEnemiesPerRoom more rolls, so with enemyChance 0.5 and 2 rolls a room
                // averages 0.5 × (2 × 0.5) = 0.5 enemies.
                if (Nyx.value < enemyChance)
                {
                    int num = Nyx.Range(1, maxEnemiesPerRoom + 1);

                    for(int i = 0; i < maxEnemiesPerRoom; i++)
                    {
                        if(Nyx.value < enemyChance)
                        {
                            // The spawn cell is drawn anywhere in the room's range for each enemy,
                            // so two enemies can share a spot.
                            Instantiate(GetEnemy(enemyPrefabs), map[Nyx.Range(r.x1, r.x2), Nyx.Range(r.y1, r.y2), Nyx.Range(r.z1, r.z2)].transform.position, Quaternion.identity, transform);
                            enemyCount++;
                        }
                    }
                }
            }
            yield return null;
        }

        float offset = Nyx.Range(-100f, 100f);

        int[] order = Nyx.Shuffle(Enumerable.Range(0, cellPrefab.topDecorators.Length).ToArray());

        // As in the cave level, each decorator type gets a fresh noise field, and a cell keeps the
        // first type that reaches it.
        for (int i = 0; i < cellPrefab.topDecorators.Length; i++)
        {
            offset = Nyx.Range(-100f, 100f);
            for (int x = 0; x < size.x; x++)
            {
                // y stops one below the top because the test reads the cell at y + 1, so the top
                // layer gets no top decorators.
                for (int y = 0; y < size.y - 1; y++)
                {
                    for (int z = 0; z < size.z; z++)
                    {
                        float val = Noise.Perlin3D((x + offset) / 10f, (y + offset) / 10f, (z + offset) / 10f, 1f);
                        if (!map[x, y, z].hasTopDecorator && val <= decoratorThreshold && map[x, y, z].isActive && !map[x, y + 1, z].active)
                        {
                            map[x, y, z].topDecorators[order[i]].gameObject.SetActive(true);
                            map[x, y, z].hasTopDecorator = true;
                        }
                    }
                }
            }
        }

        // The exit goes at the centre of the farthest connected room found above.
        Instantiate(exitPrefab, exitRoom.center.Vector3, Quaternion.identity, transform);
        base.Generate(floor);
    }
}
