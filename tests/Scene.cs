using System.Linq;
using Gallanix;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The stand-in's world is global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test from a cleared world and the scene the example builds, as the program joins them.
/// </summary>
static class Scene
{
    /// <summary>
    /// Seeds Nyx, builds the scene for the weapon (its level list cut to the named type, if any) and runs frames
    /// until GameManager has generated sector 1 and the player stands at its start. setup runs before the first frame.
    /// </summary>
    public static GameManager Start(string weapon = "machinegun", string level = null, int seed = 1, System.Action setup = null)
    {
        Host.Clear();
        Nyx.Initialize(seed);
        GameManager manager = SceneBuilder.Build(weapon);
        if (level != null)
        {
            manager.levelPrefabs = manager.levelPrefabs.Where(l => l.name == level).ToArray();
        }
        setup?.Invoke();
        for (int i = 0; i < 3000 && !Ready; i++)
        {
            Host.RunFrames(1);
        }
        Assert.True(Ready, "sector 1 was not generated");
        return manager;
    }

    static bool Ready => Level.level != null && Level.level.generated && Player.player != null && Player.player.gameObject.activeSelf;

    /// <summary>Runs frames holding the given buttons and axes, e.g. Frames(60, ("Fire1", 1)).</summary>
    public static void Frames(int count, params (string name, float value)[] held)
    {
        Host.SetInput(held.ToDictionary(h => h.name, h => h.value));
        Host.RunFrames(count);
    }

    /// <summary>Every visible text, one a line.</summary>
    public static string Hud => string.Join("\n", Host.FindAll<Text>().Select(t => t.text));
}
