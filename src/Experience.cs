/*
 * XP pickup that moves straight toward Player.position at suckSpeed units per second and sets its
 * rigidbody mass to zero every frame. When it touches the Player-tagged object it adds one
 * experience, which may level the player up through Player.experience, plays its sound and
 * destroys itself.
 */
using UnityEngine;

public class Experience : MonoBehaviour {
    public AudioClip pickupSound;
    private SphereCollider collide;

    public Rigidbody rigid;
    public MeshRenderer rend;

    public float suckSpeed = 12;

    private void Start() {
        rend.sharedMaterial.color = GameSettings.xpColor;
        collide = GetComponent<SphereCollider>();
    }

    void Update() {
        rigid.mass = 0;
        transform.position = Vector3.MoveTowards(transform.position, Player.position, suckSpeed * Time.deltaTime);
    }

    private void OnCollisionEnter(Collision collision) {
        if (collision.gameObject.CompareTag("Player")) {
            collision.gameObject.GetComponent<Player>().experience++;
            AudioManager.PlayClip(pickupSound, true);
            Destroy(gameObject);
        }
    }
}
