// Stand-in for the Kino glitch image effects: behaviours that keep the strengths the game sets; nothing is drawn.
using UnityEngine;

namespace Kino
{
    public class DigitalGlitch : MonoBehaviour
    {
        public float intensity;
    }

    public class AnalogGlitch : MonoBehaviour
    {
        public float colorDrift;
        public float horizontalShake;
        public float verticalJump;
    }
}
