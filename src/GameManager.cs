using System.Collections;
using Gallanix;
using UnityEngine;

/// <summary>
/// The scene's manager: gives the player the chosen weapon, runs the sectors and keeps the run's
/// score and pause state.
/// </summary>
public class GameManager : MonoBehaviour
{
    public static GameManager manager;
    public static int score;
    public static int sector;
    public static string sectorName;
    public static bool paused;

    public Level[] levelPrefabs;
    public Weapon weapon;
    public Player player;

    /// <summary>
    /// Statics outlive a run, so a new run starts them afresh.
    /// </summary>
    void Awake()
    {
        manager = this;
        score = 0;
        sector = 0;
        sectorName = "";
        paused = false;
        Level.level = null;
        Exit.exitOpen = false;
        Weapon.lasers = null;
        Weapon.hitIndicators = null;
    }

    void Start()
    {
        player.SetWeapon(weapon);
        StartCoroutine(NextLevel());
    }

    public static void PauseUnpause()
    {
        paused = !paused;
        Time.timeScale = paused ? 0 : 1;
    }

    /// <summary>
    /// Exit starts this on itself and goes with the old level, so the work runs on the manager.
    /// </summary>
    public IEnumerator NextLevel()
    {
        yield return manager.StartCoroutine(ChangeLevel());
    }

    /// <summary>
    /// The old level is gone a frame before the new one exists, and the new one is generated while
    /// inactive, so neither acts on the other and no enemy runs before the level is complete.
    /// </summary>
    IEnumerator ChangeLevel()
    {
        player.gameObject.SetActive(false);
        if (Level.level != null)
        {
            Destroy(Level.level.gameObject);
        }
        yield return null;

        sector++;
        Level prefab = Nyx.Choice(levelPrefabs);
        Level level = Instantiate(prefab);
        level.gameObject.SetActive(false);
        sectorName = prefab.name;
        yield return StartCoroutine(level.Generate(sector));

        level.gameObject.SetActive(true);
        Player.position = player.transform.position = level.GetStart();
        player.gameObject.SetActive(true);
    }
}
