using InControl;
using UnityEngine;

/// <summary>
/// Kept in the scene: stops the controller's rumble once the time asked for has passed. A new
/// rumble replaces the one running.
/// </summary>
public class RumbleManager : MonoBehaviour
{
    static float timeLeft;
    static bool rumbling;

    public static void Rumble(float intensity, float seconds)
    {
        InputManager.ActiveDevice.Vibrate(intensity);
        timeLeft = seconds;
        rumbling = true;
    }

    void Update()
    {
        timeLeft -= Time.deltaTime;
        if (rumbling && timeLeft <= 0)
        {
            rumbling = false;
            InputManager.ActiveDevice.StopVibration();
        }
    }
}
