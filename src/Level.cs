using System.Collections;
using System.Linq;
using Gallanix;
using UnityEngine;

/// <summary>
/// Base of the level types. A subclass's Generate builds the level, and the base makes the exit once
/// the level is generated and fewer than 3 enemies remain.
/// </summary>
public class Level : MonoBehaviour
{
    public static Level level;

    public IntVector3 size;

    public Enemy[] enemyPrefabs;
    public float enemyChance = 0.01f;
    public int enemyCount;

    public Exit exitPrefab;
    public Exit exit;

    public int minChests = 1;
    public int maxChests = 3;

    public bool generated;
    bool exitMade;

    public virtual Vector3 GetStart()
    {
        return transform.position;
    }

    /// <summary>
    /// Overrides call this first, then place the new exit; it removes the exit made before, if any.
    /// </summary>
    public virtual void MakeExit()
    {
        if (exit != null)
        {
            Destroy(exit.gameObject);
        }
    }

    /// <summary>
    /// A random prefab, each weighted by its Enemy.chance.
    /// </summary>
    public Enemy GetEnemy(Enemy[] prefabs)
    {
        return (Enemy)Nyx.WeightedChoice(prefabs.Select(e => new WeightedRandomObject { value = e, weight = e.chance }).ToList());
    }

    /// <summary>
    /// A plain method, not an iterator, so the overrides' base.Generate(floor) statement runs it: it
    /// marks the level generated and returns null.
    /// </summary>
    public virtual IEnumerator Generate(int floor)
    {
        generated = true;
        return null;
    }

    /// <summary>
    /// Below 3 enemies Enemy.Update starts removing unseen ones without counting them, so that is when
    /// the exit is made, once.
    /// </summary>
    protected void Update()
    {
        if (generated && !exitMade && enemyCount < 3)
        {
            exitMade = true;
            MakeExit();
        }
    }
}
