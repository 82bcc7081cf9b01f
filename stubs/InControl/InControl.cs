// Stand-in for the InControl input plug-in: the manager's settings and the active device's rumble. No device
// is read; vibration keeps the strength the game asks for.
using UnityEngine;

namespace InControl
{
    public class InControlManager : MonoBehaviour
    {
        public bool invertYAxis;
    }

    public class InputDevice
    {
        /// <summary>The stand-in's own read-out: the strength the device is vibrating at, 0 when still.</summary>
        public float vibration;

        public void Vibrate(float intensity) { vibration = intensity; }
        public void StopVibration() { vibration = 0; }
    }

    public static class InputManager
    {
        public static InputDevice ActiveDevice { get; } = new InputDevice();
    }
}
