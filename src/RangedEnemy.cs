/*
 * Enemy that acts while the game is unpaused and the player is in line of sight. It turns to face
 * the player on the yaw axis and fires a projectile toward it every fireRate seconds. The timer
 * does not advance while the player is out of sight.
 */
using UnityEngine;

public class RangedEnemy : Enemy {
    public Projectile projectilePrefab;
    private float timer;

    public float fireRate = 1.5f;
    public float projectileForce = 75;
    public float velocityMax = 10;
    public float acceleration = 5;
    public float maxDistance = 10;

    public AudioClip shootSound;

    private void Update() {
        base.Update();
        if (!GameManager.paused) {
            if (PlayerInLineOfSight(transform.position)) {
                if (timer < fireRate) {
                    timer += Time.deltaTime;
                } else {
                    AudioManager.PlayClip(shootSound, transform.position, true);
                    Projectile projectile = Instantiate(projectilePrefab, graphics.transform.position, Quaternion.identity, Level.level.transform);
                    projectile.gameObject.GetComponent<MeshRenderer>().material.color = GameSettings.enemyProjectileColor;
                    // The direction is normalized, so the launch force is projectileForce whatever
                    // the distance. The projectile is a child of the level, not of the enemy.
                    projectile.gameObject.GetComponent<Rigidbody>().AddForce((Player.position - graphics.transform.position).normalized * projectileForce);
                    timer = 0;
                }
                Vector3 rot = Quaternion.LookRotation(Player.position - transform.position).eulerAngles;
                transform.rotation = Quaternion.Euler(0, rot.y, 0);
            }
        }
    }
}
