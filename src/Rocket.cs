/*
 * Rocket projectile that explodes on its first collision. It hides its graphics, shows the
 * explosion, stops, and swaps its collider for a trigger sphere of radius hitRadius. It damages
 * actors inside that sphere for explodeTime seconds, then destroys itself. OnEnable undoes that
 * state.
 */
using UnityEngine;
using System.Collections;

public class Rocket : MonoBehaviour {
    public int damage = 5;
    public Rigidbody rigid;
    public MeshRenderer rend;
    public SphereCollider collide;
    public ParticleSystem particleSys;

    public float explodeTime = .1f;

    private SphereCollider sphere;
    public float hitRadius = 10;
    public GameObject graphics;
    public GameObject explosion;

    void Start() {
        ParticleSystem.MainModule main = particleSys.main;
        main.startColor = GameSettings.playerColor;
    }

    void OnEnable() {
        graphics.SetActive(true);
        explosion.SetActive(false);
        
        collide.enabled = true;
        // Removes a trigger sphere left over from an earlier explosion.
        Destroy(sphere);
    }

    void OnCollisionEnter(Collision collision) {
        print("rocket collided with " + collision.gameObject.name);
        graphics.SetActive(false);
        explosion.SetActive(true);
        
        collide.enabled = false;
        gameObject.layer = 0;
        sphere = gameObject.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        sphere.radius = hitRadius;

        StartCoroutine(Destroy());
        rigid.velocity = Vector3.zero;
    }

    private void OnTriggerEnter(Collider other) {
        Actor act = other.gameObject.GetComponent<Actor>();
        if (act != null) {
            // Damage is applied only when no Level-layer collider lies between the blast centre
            // and the actor. Any Actor qualifies, the player included, since no tag is checked.
            if (!Physics.Linecast(transform.position, act.transform.position, 1 << LayerMask.NameToLayer("Level"))) {
                act.TakeDamage(damage);
            }
        }
    }

    IEnumerator Destroy() {
        yield return new WaitForSeconds(explodeTime);
        Destroy(this.gameObject);
    }
}
