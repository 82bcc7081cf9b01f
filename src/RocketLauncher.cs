/*
 * Projectile weapon that aims a rocket at whatever the ray from the camera centre hits, or along
 * the camera's forward when nothing is hit, and launches it with projectileForce.
 */
using UnityEngine;
using Gallanix;

public class RocketLauncher : Weapon {
    public Rocket projectilePrefab;

    public float projectileForce = 150;

    public override void Fire(){
        if (canFire) {
            Vector3 direction = Vector3.zero;
            RaycastHit hit;
            if (Physics.Raycast(Player.player.cam.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2)), out hit, Mathf.Infinity, layerMask)) {
                print("hit " + hit.transform.gameObject.name);
                // direction holds the hit point, which is a position; Vector3.zero stands for no
                // hit.
                direction = hit.point;
            }
            
            Rocket rocket = Instantiate(projectilePrefab, transform.position, Quaternion.identity, transform);
            // The rocket is spawned as a child so it starts 2.5 units up in the weapon's local
            // space. It is then moved under the level so it no longer follows the weapon; changing
            // its parent keeps its world pose.
            rocket.transform.localPosition = new Vector3(0, 2.5f, 0);
            if (direction == Vector3.zero) {
                rocket.transform.localRotation = Quaternion.identity;
            } else {
                rocket.transform.rotation = Quaternion.LookRotation(direction - rocket.transform.position);
            }
            rocket.transform.parent = Level.level.transform;
            rocket.rend.material.color = GameSettings.playerColor;
            if (direction == Vector3.zero) {
                print("Firing at nothing");
                rocket.rigid.AddForce(Player.player.cam.transform.forward.normalized * projectileForce);
            } else {
                print("Firing at something");
                rocket.rigid.AddForce((direction - rocket.transform.position).normalized * projectileForce);
            }
        }
        base.Fire();
    }
}
