using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gallanix;
using UnityEngine;

/// <summary>
/// Lays chunk copies along a random path through a grid of chunk positions, each joined to the one
/// before with their facing exits opened.
/// </summary>
public class Maze : Level
{
    public Chunk chunkPrefab;
    public int numChunks = 6;
    /// <summary>
    /// The grid of chunk positions; a chunk stands at its position × the chunk's size.
    /// </summary>
    public IntVector3 gridSize = new IntVector3(3, 2, 3);
    public int maxEnemiesPerChunk = 2;

    List<Chunk> chunks;

    // Steps in Direction's order: Up, Down, Left, Right, Forward, Back.
    static readonly IntVector3[] steps = { new IntVector3(0, 1, 0), new IntVector3(0, -1, 0), new IntVector3(-1, 0, 0), new IntVector3(1, 0, 0), new IntVector3(0, 0, 1), new IntVector3(0, 0, -1) };

    public override Vector3 GetStart()
    {
        return chunks[0].floorCenter.transform.position;
    }

    public override void MakeExit()
    {
        base.MakeExit();
        Chunk nearest = chunks.OrderBy(c => Vector3.Distance(c.center.transform.position, Player.position)).First();
        exit = Instantiate(exitPrefab, nearest.center.transform.position, Quaternion.identity, transform);
    }

    public override IEnumerator Generate(int floor)
    {
        Level.level = this;
        IntVector3 cs = chunkPrefab.size;
        size = new IntVector3(gridSize.x * cs.x, gridSize.y * cs.y, gridSize.z * cs.z);
        chunks = new List<Chunk>();

        IntVector3 pos = new IntVector3(Nyx.Range(0, gridSize.x), Nyx.Range(0, gridSize.y), Nyx.Range(0, gridSize.z));
        Chunk last = null;
        Direction dir = Direction.Up;
        while (true)
        {
            Chunk chunk = Instantiate(chunkPrefab, new Vector3(pos.x * cs.x, pos.y * cs.y, pos.z * cs.z), Quaternion.identity, transform);
            chunk.Generate();
            chunk.position = pos;
            chunk.criticalPath = true;
            if (last != null)
            {
                last.direction = dir;
                chunk.AddConnection(last);
                Open(last, chunk, dir);
            }
            chunks.Add(chunk);
            last = chunk;
            yield return null;

            // The path goes on to a free neighbouring position, and ends early if there is none.
            // Its first step never goes down, so the start keeps a solid floor under it.
            List<Direction> free = new List<Direction>();
            for (int d = 0; d < steps.Length; d++)
            {
                IntVector3 n = new IntVector3(pos.x + steps[d].x, pos.y + steps[d].y, pos.z + steps[d].z);
                if (n.x >= 0 && n.y >= 0 && n.z >= 0 && n.x < gridSize.x && n.y < gridSize.y && n.z < gridSize.z && !chunks.Any(c => c.position.Equals(n))
                    && !(chunks.Count == 1 && d == (int)Direction.Down))
                {
                    free.Add((Direction)d);
                }
            }
            if (chunks.Count >= numChunks || free.Count == 0)
            {
                break;
            }
            dir = Nyx.Choice(free);
            pos = new IntVector3(pos.x + steps[(int)dir].x, pos.y + steps[(int)dir].y, pos.z + steps[(int)dir].z);
        }

        foreach (Chunk chunk in chunks)
        {
            chunk.PlaceDecorators();
            chunk.CombineMeshes();
            chunk.SetColor(GameSettings.levelColor);
            // The first chunk holds the start, so it gets no enemies.
            for (int i = 0; chunk != chunks[0] && i < maxEnemiesPerChunk; i++)
            {
                if (Nyx.value < enemyChance)
                {
                    Instantiate(GetEnemy(enemyPrefabs), chunk.GetEmptyCell().transform.position, Quaternion.identity, transform);
                    enemyCount++;
                }
            }
            yield return null;
        }

        int chests = Nyx.Range(minChests + Perk.extraChests, maxChests + 1 + Perk.extraChests);
        for (int i = 0; i < chests; i++)
        {
            Nyx.Choice(chunks).PlaceChest();
        }

        base.Generate(floor);
    }

    /// <summary>
    /// Opens the exits of a and b that face each other, b lying in direction d from a.
    /// </summary>
    static void Open(Chunk a, Chunk b, Direction d)
    {
        switch (d)
        {
            case Direction.Up: a.topExit = b.bottomExit = true; break;
            case Direction.Down: a.bottomExit = b.topExit = true; break;
            case Direction.Left: a.leftExit = b.rightExit = true; break;
            case Direction.Right: a.rightExit = b.leftExit = true; break;
            case Direction.Forward: a.frontExit = b.backExit = true; break;
            case Direction.Back: a.backExit = b.frontExit = true; break;
        }
    }
}
