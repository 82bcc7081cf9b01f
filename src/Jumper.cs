/*
 * Enemy that acts only while the game is unpaused, a player exists and the player is in line of
 * sight. It turns to face the player and jumps toward it after a waiting time drawn between
 * minJumpTime and maxJumpTime, drawing a new time after each jump. Touching the player deals
 * damage.
 */
using Gallanix;
using UnityEngine;

public class Jumper : Enemy {
    public LayerMask groundedLayerMask;
    private float timer;

    public float groundedDistance = 1.2f;
    public float damage = 1;

    private float jumpTime;
    public float minJumpTime = 1;
    public float maxJumpTime = 3;

    public float jumpForce = 400;
    public float forwardForce = 100;

    private void Start() {
        base.Start();
        jumpTime = Nyx.Range(minJumpTime, maxJumpTime);
    }

    private void Update() {
        base.Update();
        if (!GameManager.paused && Player.player != null && PlayerInLineOfSight(transform.position)) {
            transform.LookAt(Player.player.transform);
            // Keeps only the yaw from LookAt, so the body stays upright even when the player is
            // above or below it.
            transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);
            if(timer < jumpTime) {
                timer += Time.deltaTime;
            } else {
                rigid.AddForce(transform.up * jumpForce);
                rigid.AddForce(transform.forward * forwardForce);
                timer = 0;
                jumpTime = Nyx.Range(minJumpTime, maxJumpTime);
            }
        }
    }

    private void OnCollisionEnter(Collision collision) {
        if(collision.gameObject.CompareTag("Player")) {
            Player.player.TakeDamage(damage);
        }
    }
}
