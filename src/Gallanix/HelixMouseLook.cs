/*
 * Turns look input into body yaw and camera pitch on each frame while the game is unpaused. Input
 * comes from ControlManager.Look and is scaled by a multiplier: on a controller it ramps from
 * startLookSpeed up to 1 while the stick is held, and with a mouse it stays at 1. Pitch builds up
 * in rotX across frames.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gallanix
{
    [AddComponentMenu("Controller/Gallanix Mouse Look")]
    public class HelixMouseLook : MonoBehaviour
    {

        public string mouseHorizontalAxis = "Mouse X";
        public string mouseVerticalAxis = "Mouse Y";
        public string rightStickHorizontalAxis = "Right Stick X";
        public string rightStickVerticalAxis = "Right Stick Y";
        public bool lockCursor = true;
        public bool canRotate = true;
        public bool invertLook;
        /// <summary>
        /// Pitch built up over frames; it is clamped to ±89 at the start of each unpaused frame.
        /// </summary>
        public float rotX = 0f;
        public Transform characterBody;
        Vector2 mouseInput;
        Vector2 rightStick;
        Vector2 _lookInput;
        public float lookSpeedMultiplier;
        public float startLookSpeed = 0.8f;
        public Vector2 lookInput
        {
            get
            {
                return _lookInput;
            }
        }

        // Use this for initialization
        void Start()
        {
            lookSpeedMultiplier = 1f;
            // The inversion setting is read once here and is not re-checked while running.
            invertLook = FindObjectOfType<InControl.InControlManager>().invertYAxis;
        }

        // Update is called once per frame
        void Update()
        {
            if(GameManager.paused == false)
            {
                rotX = Mathf.Clamp(rotX, -89f, 89f);

                if (lockCursor)
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
                else
                {
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                }

                _lookInput = ControlManager.Look;
                // This evaluates as (IsController && x != 0) || y != 0. The multiplier grows by
                // deltaTime each frame; at 60 fps it goes from 0.8 to 1 in about 12 frames.
                if(ControlManager.IsController && _lookInput.x != 0 || _lookInput.y != 0)
                {
                    if(lookSpeedMultiplier < 1)
                    {
                        lookSpeedMultiplier += Time.deltaTime;
                    }
                    else
                    {
                        lookSpeedMultiplier = 1;
                    }
                }
                else if (ControlManager.IsController && (lookInput.x == 0 && lookInput.y == 0))
                {
                    lookSpeedMultiplier = startLookSpeed;
                }
                else if(!ControlManager.IsController)
                {
                    lookSpeedMultiplier = 1;
                }
                _lookInput *= lookSpeedMultiplier;
                
                if (canRotate)
                {
                    // Yaw turns the separate body transform, while pitch below turns only this
                    // object.
                    characterBody.transform.Rotate(0, _lookInput.x, 0);
                    float cameraPitch = rotX + _lookInput.y;
                    if (invertLook)
                    {
                        cameraPitch *= -1;
                        
                    }
                    // Input that would push the pitch past ±90 is dropped for that frame, not
                    // clamped.
                    if (cameraPitch >= -90 && cameraPitch <= 90)
                    {
                        rotX += _lookInput.y;
                        // Positive pitch becomes a negative Euler x angle, and the current y and z
                        // angles are kept.
                        transform.rotation = Quaternion.Euler(Mathf.Clamp(-cameraPitch, -90, 90), transform.rotation.eulerAngles.y, transform.rotation.eulerAngles.z);
                    }

                }
            }
            
        }
    }
}
