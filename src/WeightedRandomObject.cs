/// <summary>
/// Pairs an object with an integer weight for Nyx.WeightedChoice.
/// </summary>
[System.Serializable]
public class WeightedRandomObject
{
    public UnityEngine.Object value;
    public int weight;
}
