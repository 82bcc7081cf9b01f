/*
 * Hitscan weapon that, when it can fire, casts one ray per shot from the screen centre, offset by
 * a Nyx.InsideCircleV3 value scaled by spread. Each ray damages the non-player actor it hits, or
 * damages the decoration it hits.
 */
using UnityEngine;
using Gallanix;

public class MachineGun : Weapon {

    public float spread = 2;

    public override void Fire() {
        if (canFire) {
            // shotMultiplier is a float compared with an int counter, so a value of 1.5 fires two
            // rays.
            for (int i = 0; i < player.shotMultiplier; i++) {
                Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0) + Nyx.InsideCircleV3(spread * Perk.spreadMultiplier));
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit, range, layerMask)) {
                    GetHitIndicator(hit.point);
                    GameObject obj = hit.transform.gameObject;
                    Actor act = obj.GetComponent<Actor>();
                    if (act != null && !obj.CompareTag("Player")) {
                        act.TakeDamage(dmg, transform.position);
                    } else {
                        if (obj.CompareTag("Decoration")) {
                            obj.GetComponent<Decorator>().Damage();
                        }
                    }
                }
            }
        }
        // base.Fire runs even when canFire is false.
        base.Fire();
    }
}
