/*
 * Enemy that spins its graphics and pushes itself toward the player while the player is in line of
 * sight. Its speed cap shrinks as it gets near the player. It hurts the player on contact at most
 * once per hitDelay.
 */
using UnityEngine;
using System.Collections;

public class MeleeEnemy : Enemy {
    public float rotationSpeed = 2;
    public float velocityMax = 7;
    public float acceleration = 5;

    public float damage = 1;
    public float hitDelay = 1;
    private bool canHit = true;

    private float velocityCap = 7;

    void Update() {
        base.Update();
        float dist = Vector3.Distance(transform.position, Player.position);
        // With the default velocityMax of 7, the cap is 3.5 at distance 2. At distance 1 or less
        // it is 0, so the enemy coasts in instead of accelerating.
        velocityCap = Mathf.Lerp(velocityMax, 0, (1 / dist));
        if (!GameManager.paused) {
            graphics.Rotate(0, Time.deltaTime * rotationSpeed, 0);
            if (PlayerInLineOfSight(transform.position)) {
                if (rigid.velocity.magnitude <= velocityCap) {
                    rigid.AddForce((Player.position - transform.position) * acceleration);
                }
            }
        }
    }

    private void OnCollisionStay(Collision collision) {
        if (canHit && collision.gameObject.CompareTag("Player")) {
            Player p = collision.gameObject.GetComponent<Player>();
            p.TakeDamage(damage, transform.position);
            StartCoroutine(HitTimer());
        }
    }

    IEnumerator HitTimer() {
        canHit = false;
        yield return new WaitForSeconds(hitDelay);
        canHit = true;
    }
}
