/*
 * Damages the Player-tagged object it enters, passing its own position as the hit point, then
 * destroys itself; it ignores every other trigger.
 */
using UnityEngine;

public class Projectile : MonoBehaviour {

    public float damage = 1;

    private void OnTriggerEnter(Collider other) {
        if(other.gameObject.CompareTag("Player")) {
            other.gameObject.GetComponent<Player>().TakeDamage(damage, transform.position);
            Destroy(gameObject);
        }
    }
}
