/*
 * Builds a floating-islands level on a flat size.x by size.z grid of cells, where a cell is active
 * when a 2D Perlin field is positive there. Further noise layers lift cells to stepped heights.
 * The exit goes on a random inactive cell, and enemies, decorators and chests go on active cells.
 * Update returns a fallen player to the position stored by GetStart and keeps spawned enemies
 * inside the level's bounds, so GetStart must run before the player can fall. Generate multiplies
 * size.y by baseHeightMultiplier, and from then on size.y measures world height rather than layer
 * count.
 */
using System.Collections.Generic;
using System.Collections;
using Gallanix;
using UnityEngine;
using System.Linq;

public class Islands : Level
{
    public Cell cellPrefab;

    public int baseHeightMultiplier = 5;

    public float decoratorThreshold = -0.25f;

    /// <summary>
    /// Holds only the enemies spawned by Generate; it stays null until then, which Update checks
    /// for.
    /// </summary>
    List<Enemy> enemies;

    /// <summary>
    /// Set by GetStart and reused by Update as the respawn point.
    /// </summary>
    Vector3 startPos;
    Cell[,] map;

    public override Vector3 GetStart()
    {
        // Draws random cells until an active one comes up and starts the player 2 units above it;
        // if no cell is active, the loop never ends.
        Cell c = map[Nyx.Range(0, size.x), Nyx.Range(0, size.z)];
        while (!c.isActive)
        {
            c = map[Nyx.Range(0, size.x), Nyx.Range(0, size.z)];
        }
        startPos = c.transform.position + Vector3.up * 2;
        return startPos;
    }

    /// <summary>
    /// Sorts every inactive cell by distance to the player and takes the first, with no distance
    /// limit; if no cell is inactive, indexing the empty list throws.
    /// </summary>
    public override void MakeExit()
    {
        base.MakeExit();

        List<Vector3> exitLocations = new List<Vector3>();

        for (int x = 0; x < size.x; x++)
        {
            for (int z = 0; z < size.z; z++)
            {
                if (!map[x, z].isActive)
                {
                    exitLocations.Add(map[x, z].transform.position);
                }
            }
        }

        exit = Instantiate(exitPrefab, exitLocations.OrderBy(pos => Vector3.Distance(pos, Player.position)).ToList()[0], Quaternion.identity, transform);
    }

    public void Update()
    {
        base.Update();

        // Falling to y -20 or below sends the player back to startPos at a cost of 1 damage.
        if(Player.position.y <= -20)
        {
            Player.player.transform.position = startPos;
            Player.player.TakeDamage(1);
        }

        if(enemies != null)
        {
            foreach(Enemy e in enemies)
            {
                // Unity's null check also skips enemies that have been destroyed.
                if (e != null)
                {
                    // An enemy outside the box loses its velocity before it is clamped, so it
                    // stops instead of heading out again; the box spans 0 to size in x and z, and
                    // from 5 below 0 to 5 above size.y in y.
                    if (e.transform.position.x > size.x || e.transform.position.x < 0 || (e.transform.position.y > size.y + 5 || e.transform.position.y < -5 || e.transform.position.z > size.z || e.transform.position.z < 0))
                    {
                        e.rigid.velocity = Vector3.zero;
                    }

                    e.transform.position = new Vector3(Mathf.Clamp(e.transform.position.x, 0, size.x), Mathf.Clamp(e.transform.position.y, -5, size.y + 5), Mathf.Clamp(e.transform.position.z, 0, size.z));
                }
            }
        }
    }

    public override IEnumerator Generate(int floor)
    {
        Level.level = this;
        map = new Cell[size.x, size.z];

        float offset = Nyx.Range(-100f, 100f);

        for(int x = 0; x < size.x; x++)
        {
            for(int z = 0; z < size.z; z++)
            {
                map[x, z] = Instantiate(cellPrefab, new Vector3(x, 0, z), Quaternion.identity, transform);
                // Positive noise makes the cell an island tile.
                map[x, z].isActive = Noise.Perlin2D((x + offset) / 10f, (z + offset) / 10f, 1f) > 0;
            }
            yield return null;
        }

        List<Cell> exitCells = new List<Cell>();

        // Each layer i from 1 to size.y - 1 lifts the cells where its own noise is positive to
        // baseHeightMultiplier × i plus a noise term, and later layers overwrite earlier ones.
        // With multiplier 5, a cell last lifted at i = 3 with height noise 0.2 sits at y 15.2;
        // cells never lifted stay at 0, and inactive cells move too.
        for(int i = 1; i < size.y; i++)
        {
            offset = Nyx.Range(-100f, 100f);
            float heightOffset = Nyx.Range(-100f, 100f);
            for (int x = 0; x < size.x; x++)
            {
                for(int z = 0; z < size.z; z++)
                {
                    float val = Noise.Perlin2D((x + offset) / 10f, (z + offset) / 10f, 1f);
                    if (val > 0)
                    {
                        map[x, z].transform.position = new Vector3(x, (baseHeightMultiplier * i) + Noise.Perlin2D((x + heightOffset) / 10f, (z + heightOffset) / 10f, 1f), z);
                    }

                    // On the last layer, inactive cells are gathered as exit spots; the exit goes
                    // 1 unit above one of them.
                    if(i == size.y - 1)
                    {
                        if (!map[x,z].isActive)
                        {
                            exitCells.Add(map[x, z]);
                        }
                    }
                }
                yield return null;
            }
        }

        Instantiate(exitPrefab, Nyx.Choice(exitCells).transform.position + Vector3.up, Quaternion.identity, transform);

        // From here size.y is a world height, which matches the bounds Update clamps enemies to.
        size.y *= baseHeightMultiplier;

        enemies = new List<Enemy>();

        for (int x = 0; x < size.x; x++)
        {
            for (int z = 0; z < size.z; z++)
            {
                if (map[x,z].isActive)
                {
                    if (Nyx.value < enemyChance)
                    {
                        // Each active cell rolls against enemyChance; an enemy starts 1 unit above
                        // its cell and is tracked for Update's bounds check.
                        Enemy enemy = Instantiate(GetEnemy(enemyPrefabs), map[x, z].transform.position + Vector3.up, Quaternion.identity, transform);
                        enemies.Add(enemy);
                        enemyCount++;
                    }
                }

            }
        }

        int[] order = Nyx.Shuffle(Enumerable.Range(0, cellPrefab.topDecorators.Length).ToArray());

        // Each decorator type gets a fresh noise field, and a cell keeps the first type that
        // reaches it; no open-space test applies here.
        for (int i = 0; i < cellPrefab.topDecorators.Length; i++)
        {
            yield return null;
            offset = Nyx.Range(-100f, 100f);
            for (int x = 0; x < size.x; x++)
            {
                for (int z = 0; z < size.z; z++)
                {
                    float val = Noise.Perlin2D((x + offset) / 10f, (z + offset) / 10f, 1f);
                    if (!map[x, z].hasTopDecorator && val <= decoratorThreshold && map[x, z].isActive)
                    {
                        map[x, z].topDecorators[order[i]].gameObject.SetActive(true);
                        map[x, z].hasTopDecorator = true;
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
                for (int z = 0; z < size.z; z++)
                {
                    float val = Noise.Perlin2D((x + offset) / 10f, (z + offset) / 10f, 1f);
                    if (!map[x, z].hasBottomDecorator && val <= decoratorThreshold && map[x, z].isActive)
                    {
                        map[x, z].bottomDecorators[order[i]].gameObject.SetActive(true);
                        map[x, z].hasBottomDecorator = true;
                    }
                }
            }
        }

        // Chests go on active cells without a top decorator; the count is drawn as in the cave
        // level, and placing stops when the cells run out.
        List<Cell> chestCells = new List<Cell>();
        for (int x = 0; x < size.x; x++)
        {
            for (int z = 0; z < size.z; z++)
            {
                if (map[x, z].isActive && !map[x, z].hasTopDecorator)
                {
                    chestCells.Add(map[x, z]);
                }
            }
        }

        if (chestCells.Count > 0)
        {
            int chests = Nyx.Range(minChests + Perk.extraChests, maxChests + 1 + Perk.extraChests);
            for (int i = 0; i < chests && chestCells.Count > 0; i++)
            {
                Cell cell = Nyx.Choice(chestCells);
                chestCells.Remove(cell);
                cell.chest.gameObject.SetActive(true);
            }
        }

        generated = true;
    }
    
}
