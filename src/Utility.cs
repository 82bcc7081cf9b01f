using System.Linq;

public static class Utility
{
    /// <summary>
    /// The string repeated count times, so ("*", 3) gives "***".
    /// </summary>
    public static string Multiply(string s, int count)
    {
        return string.Concat(Enumerable.Repeat(s, count));
    }
}
