using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Created when the player dies; shows how far the run got.
/// </summary>
public class DeathScreen : MonoBehaviour
{
    public Text text;

    void Start()
    {
        text.text = string.Format("you died in sector {0} // score: {1}", GameManager.sector, GameManager.score);
    }
}
