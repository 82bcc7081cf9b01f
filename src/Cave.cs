/*
 * Builds a cave level inside a size.x by size.y by size.z grid of Cell instances, where an active
 * cell is rock and an inactive one is open space, then places the start, exit, enemies, decorators
 * and chests in it. Generate must run first, because it fills map, which GetStart, MakeExit and
 * the neighbour helpers all read, and it spreads its work across frames by yielding. Rock comes
 * from one 3D Perlin field plus a solid outer shell. Each decorator type then gets its own fresh
 * noise field, and chests go on uncovered rock tops. GetNeighbors and HasNeighborOnTop/Bottom give
 * the six-direction and vertical tests that the placement rules use.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Gallanix;
using UnityEngine;

public class Cave : Level
{
    public Cell cellPrefab;

    List<Cell> biggestCave;
    /// <summary>
    /// Indexed [x, y, z]; each cell also stores the same indices in its position field and sits at
    /// world position (x, y, z).
    /// </summary>
    Cell[,,] map;

    /// <summary>
    /// A decorator appears where its own noise value is at or below this, so a lower value gives
    /// fewer decorators.
    /// </summary>
    public float decoratorThreshold = -0.25f;

    /// <summary>
    /// Radius around the player, in world units, within which MakeExit may place the exit.
    /// </summary>
    public float maxExitDistance = 15;

    /// <summary>
    /// Noise values below this become rock, so raising it fills more of the grid.
    /// </summary>
    public float threshold;

    /// <summary>
    /// Draws random cells until one has no active face neighbour, so the player begins surrounded
    /// by open space; if the grid has no such cell, the loop keeps drawing forever.
    /// </summary>
    public override Vector3 GetStart()
    {
        Cell c = map[Nyx.Range(0, size.x), Nyx.Range(0, size.y), Nyx.Range(0, size.z)];
        while (GetNeighbors(c).Any(o => o.isActive == true))
        {
            c = map[Nyx.Range(0, size.x), Nyx.Range(0, size.y), Nyx.Range(0, size.z)];
        }

        return c.transform.position;
    }

    /// <summary>
    /// Collects open cells within maxExitDistance of the player whose six neighbours are all open,
    /// then places the exit at one picked from them; it reads Player.position, so the player must
    /// already be placed.
    /// </summary>
    public override void MakeExit()
    {
        base.MakeExit();

        List<Vector3> exitLocations = new List<Vector3>();

        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                for(int z = 0; z < size.z; z++)
                {
                    if (!map[x, y, z].isActive && Vector3.Distance(map[x, y, z].transform.position, Player.position) <= maxExitDistance)
                    {
                        if(!GetNeighbors(map[x, y, z]).Any(o => o.isActive))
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
    /// Returns up to six face-adjacent cells and skips any direction that leaves the grid, so a
    /// cell on one face yields five, one on an edge four and a corner three.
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
        if(pos.y > 0)
        {
            neighbors.Add(map[pos.x, pos.y - 1, pos.z]);
        }
        if(pos.y < size.y - 1)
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
    /// Reports whether the cell above is rock; the top layer has nothing above and counts as
    /// covered, so it never takes a top decorator or chest.
    /// </summary>
    bool HasNeighborOnTop(Cell c)
    {
        IntVector3 pos = c.position;
        if (pos.y < size.y - 1)
        {
            return map[pos.x, pos.y + 1, pos.z].isActive;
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
            return map[pos.x, pos.y - 1, pos.z].isActive;
        }
        return true;
    }

    public override IEnumerator Generate(int floor)
    {
        map = new Cell[size.x, size.y, size.z];

        // A random shift of the sample point makes each floor's cave different, and dividing by 10
        // sets the feature scale: cell (5, 0, 3) with offset 20 samples (2.5, 2.0, 2.3).
        float offset = Nyx.Range(-100f, 100f);

        Level.level = this;

        for(int x = 0; x < size.x; x++)
        {
            // Yielding once per x slice spreads instantiation over size.x frames instead of one
            // long stall.
            yield return null;
            for(int y = 0; y < size.y; y++)
            {
                for(int z = 0; z < size.z; z++)
                {
                    map[x, y, z] = Instantiate(cellPrefab, new Vector3(x, y, z), Quaternion.identity, transform);

                    // The six border comparisons force every cell on the outer faces to rock,
                    // which closes the cave.
                    map[x, y, z].isActive = Noise.Perlin3D((x + offset) / 10f, (y + offset) / 10f, (z + offset) / 10f, 1f) < threshold || x == 0 || y == 0 || z == 0 || x == size.x - 1 || y ==size.y - 1 || z == size.z - 1;
                    map[x, y, z].position = new IntVector3(x, y, z);
                }
            }
        }

        offset = Nyx.Range(-100f, 100f);

        for(int x = 0; x < size.x; x++)
        {
            yield return null;
            for(int y = 0; y < size.y; y++)
            {
                for (int z = 0; z < size.z; z++)
                {
                    // Each open cell first rolls against enemyChance, and an enemy spawns only if
                    // all its neighbours are open too, so enemies never start touching rock.
                    if (!map[x, y, z].isActive && Nyx.value < enemyChance)
                    {
                        if (!GetNeighbors(map[x, y, z]).Any(o => o.isActive))
                        {
                            Instantiate(GetEnemy(enemyPrefabs), map[x, y, z].transform.position, Quaternion.identity, transform);
                            enemyCount++;
                        }
                    }
                }
            }
        }

        // One shuffled index order serves every cell, so order[i] is the same decorator type in each
        // cell's topDecorators, and the prefab asset is left as it is.
        int[] order = Nyx.Shuffle(Enumerable.Range(0, cellPrefab.topDecorators.Length).ToArray());
        // Each pass uses a new noise field and a single decorator type; the hasTopDecorator check
        // lets a cell keep whichever type reaches it first, so it holds at most one.
        for(int i = 0; i < cellPrefab.topDecorators.Length; i++)
        {
            yield return null;
            offset = Nyx.Range(-100f, 100f);
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    for (int z = 0; z < size.z; z++)
                    {
                        float val = Noise.Perlin3D((x + offset) / 10f, (y + offset) / 10f, (z + offset) / 10f, 1f);
                        // Only rock with open space directly above, the upper surface of a floor,
                        // can take a top decorator.
                        if (!map[x, y, z].hasTopDecorator && val <= decoratorThreshold && map[x, y, z].isActive && !HasNeighborOnTop(map[x, y, z]))
                        {
                            map[x, y, z].topDecorators[order[i]].gameObject.SetActive(true);
                            map[x, y, z].hasTopDecorator = true;
                        }
                    }
                }
            }
        }

        order = Nyx.Shuffle(Enumerable.Range(0, cellPrefab.bottomDecorators.Length).ToArray());
        for (int i = 0; i < cellPrefab.bottomDecorators.Length; i++)
        {
            yield return null;
            offset = Nyx.Range(-100f, 100f);
            for (int x = 0; x < size.x; x++)
            {
                for (int y = 0; y < size.y; y++)
                {
                    for (int z = 0; z < size.z; z++)
                    {
                        float val = Noise.Perlin3D((x + offset) / 10f, (y + offset) / 10f, (z + offset) / 10f, 1f);
                        // Bottom decorators go on rock with open space directly below, the
                        // underside of a ceiling.
                        if (!map[x, y, z].hasBottomDecorator && val <= decoratorThreshold && map[x, y, z].isActive && !HasNeighborOnBottom(map[x, y, z]))
                        {
                            map[x, y, z].bottomDecorators[order[i]].gameObject.SetActive(true);
                            map[x, y, z].hasBottomDecorator = true;
                        }
                    }
                }
            }
        }

        // Chest spots are uncovered rock tops without a top decorator, so a chest never shares a
        // cell with one.
        List<Cell> chestCells = new List<Cell>();
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                for (int z = 0; z < size.z; z++)
                {
                    if (map[x, y, z].isActive && !map[x, y, z].hasTopDecorator && !HasNeighborOnTop(map[x, y, z]))
                    {
                        chestCells.Add(map[x, y, z]);
                    }
                }
            }
        }

        if (chestCells.Count > 0)
        {
            // The upper bound has +1, so maxChests itself can be drawn. Each chest takes a different
            // cell, so fewer are visible only when there are fewer cells than chests.
            int chests = Nyx.Range(minChests + Perk.extraChests, maxChests + 1 + Perk.extraChests);
            for (int i = 0; i < chests && chestCells.Count > 0; i++)
            {
                Cell cell = Nyx.Choice(chestCells);
                chestCells.Remove(cell);
                cell.chest.gameObject.SetActive(true);
            }
        }
        else
        {
            // Reached when every uncovered rock top already holds a decorator or none exists; the
            // level then has no chests.
            print("Couldn't find place for chest!");
        }

        // Starting at 1 and stopping one short of each size skips the outer shell, so only
        // interior rock is considered.
        for(int x = 1; x < size.x - 1; x++)
        {
            for(int y = 1; y < size.y - 1; y++)
            {
                for(int z = 1; z < size.z - 1; z++)
                {
                    if (map[x, y, z].isActive)
                    {
                        // A rock cell whose six neighbours are all rock has no open face, and only
                        // such cells are switched off.
                        if (GetNeighbors(map[x, y, z]).All(c => c.isActive == true))
                        {
                            map[x, y, z].isActive = false;
                            // Hidden, yet still solid rock to GetStart, MakeExit and the later checks here.
                            map[x, y, z].active = true;
                        }
                    }
                }
            }
        }

        // Marks the level complete once every pass above has finished.
        generated = true;
        base.Generate(floor);
    }
}
