using UnityEngine;

namespace Gallanix
{
    /// <summary>
    /// The player's movement: walks the Rigidbody by ControlManager.Move relative to the body's
    /// facing, jumps while jumps are left, and bobs the camera while walking on the ground. Disabled
    /// (as during Exit's pull) it does nothing.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class Helix : MonoBehaviour
    {
        public float speed = 6;
        /// <summary>
        /// The upward speed a jump sets.
        /// </summary>
        public float jumpForce = 6;
        public int maxJumps = 2;
        public int numJumps = 2;

        /// <summary>
        /// Length of the ray cast down from the body's centre: the collider's radius plus a margin.
        /// </summary>
        public float groundDistance = 0.6f;
        public bool isGrounded;

        public bool headbob = true;
        public Transform cameraTransform;
        public float bobHeight = 0.05f;
        public float bobSpeed = 12;

        Rigidbody rigid;
        Vector3 cameraStart;
        float bobTime;

        void Start()
        {
            rigid = GetComponent<Rigidbody>();
            if (cameraTransform != null)
            {
                cameraStart = cameraTransform.localPosition;
            }
        }

        /// <summary>
        /// Not grounded until a ray says so again, so the spawn invulnerability waits for landing.
        /// </summary>
        void OnDisable()
        {
            isGrounded = false;
        }

        void Update()
        {
            if (GameManager.paused)
            {
                return;
            }

            // Every layer but the player's own (9).
            RaycastHit hit;
            isGrounded = Physics.Raycast(new Ray(transform.position, Vector3.down), out hit, groundDistance, ~(1 << 9));
            // Jumps refill only once the body is no longer rising, so the frames right after a jump,
            // still near the ground, don't give the jump back.
            if (isGrounded && rigid.velocity.y <= 0.1f)
            {
                numJumps = maxJumps;
            }

            Vector2 move = ControlManager.Move;
            Vector3 walk = (transform.forward * move.y + transform.right * move.x) * speed;
            float up = rigid.velocity.y;
            if (ControlManager.Jump && numJumps > 0)
            {
                numJumps--;
                up = jumpForce;
            }
            rigid.velocity = new Vector3(walk.x, up, walk.z);

            if (headbob && cameraTransform != null)
            {
                bool walking = isGrounded && (move.x != 0 || move.y != 0);
                bobTime = walking ? bobTime + Time.deltaTime * bobSpeed : 0;
                cameraTransform.localPosition = cameraStart + Vector3.up * Mathf.Sin(bobTime) * bobHeight;
            }
        }
    }
}
