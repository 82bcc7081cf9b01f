using UnityEngine;

/// <summary>
/// The game's input, read through Unity's default button and axis names.
/// </summary>
public static class ControlManager
{
    /// <summary>
    /// True from the frame the right stick moves until the mouse moves again.
    /// </summary>
    public static bool IsController { get; private set; }

    public static bool Pause
    {
        get { return Input.GetButtonDown("Cancel"); }
    }

    public static bool Fire
    {
        get { return Input.GetButton("Fire1"); }
    }

    public static bool Jump
    {
        get { return Input.GetButtonDown("Jump"); }
    }

    public static Vector2 Move
    {
        get { return new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")); }
    }

    /// <summary>
    /// The mouse delta, or the right stick (the axes HelixMouseLook lists) while it is in use.
    /// </summary>
    public static Vector2 Look
    {
        get
        {
            Vector2 mouse = new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
            Vector2 stick = new Vector2(Input.GetAxis("Right Stick X"), Input.GetAxis("Right Stick Y"));
            if (stick.x != 0 || stick.y != 0)
            {
                IsController = true;
            }
            else if (mouse.x != 0 || mouse.y != 0)
            {
                IsController = false;
            }
            return IsController ? stick : mouse;
        }
    }
}
