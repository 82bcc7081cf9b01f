/*
 * Holds plain static values set once, when the class is first used. They are mutable and outlive a
 * run, unlike the statics GameManager.Awake resets, so any assignment lasts until the process
 * ends.
 */
using UnityEngine;

/// <summary>
/// Player-facing settings, read by most scripts. Plain defaults: there is no options menu.
/// </summary>
public static class GameSettings
{
    /// <summary>
    /// The three-argument Color constructor sets alpha to 1.
    /// </summary>
    public static Color playerColor = new Color(0, 0.8f, 1);
    public static Color enemyColor = new Color(1, 0, 0.3f);
    public static Color deadEnemyColor = new Color(0.3f, 0, 0.1f);
    public static Color enemyProjectileColor = new Color(1, 0.5f, 0);
    public static Color levelColor = new Color(0.25f, 0.25f, 0.35f);
    public static Color exitColor = Color.white;
    public static Color chestColor = new Color(1, 0.75f, 0);
    public static Color coinColor = Color.yellow;
    public static Color xpColor = new Color(0.3f, 1, 0.3f);
    public static Color healthPickupColor = new Color(1, 0.4f, 0.7f);
    public static Color crystalColor = Color.cyan;
    public static Color mushroomColor = new Color(0.8f, 0.3f, 1);
    public static Color spikeColor = new Color(0.7f, 0.7f, 0.7f);
    /// <summary>
    /// Full, mid and low health have a colour each.
    /// </summary>
    public static Color fullHealthColor = Color.green;
    public static Color midHealthColor = Color.yellow;
    public static Color lowHealthColor = Color.red;
    public static Color hitTintColor = Color.red;

    public static bool viewBob = true;
    public static DamageIndicatorMode damageIndicator = DamageIndicatorMode.Default;
    public static float fov = 75;
}
