/// <summary>
/// Modifiers that perks would change, held at their neutral values.
/// </summary>
public static class Perk
{
    public static float dropChanceMultiplier = 1;
    public static int extraChests = 0;
    public static float enemyHealthMultiplier = 1;
    public static float lifestealChance = 0;
    public static float healthPackIncrease = 1;
    public static float spreadMultiplier = 1;
}
