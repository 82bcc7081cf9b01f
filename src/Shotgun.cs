/*
 * Fires shots pellets from a coroutine, spreading the rays over several frames. Each pellet is a
 * ray from the screen centre offset by spread and deals dmg / shots to the non-player actor it
 * hits.
 */
using Gallanix;
using System.Collections;
using UnityEngine;

public class Shotgun : Weapon {
    public int shots = 12;
    public float spread = 5;
    public int shotFrames = 3;

    public override void Fire() {
        if (canFire) {
            StartCoroutine(FireShotgun());
        }
        base.Fire();
    }

    IEnumerator FireShotgun() {
        for (int i = 0; i < shots; i++) {
            Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0) + Nyx.InsideCircleV3(spread * Perk.spreadMultiplier));
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, range, layerMask)) {
                GetHitIndicator(hit.point);
                GameObject obj = hit.transform.gameObject;
                Actor act = obj.GetComponent<Actor>();
                if (act != null && !obj.CompareTag("Player")) {
                    act.TakeDamage(dmg / shots, transform.position);
                }
            }
            // With 12 shots and 3 shotFrames it yields after pellets 0, 4 and 8, so the rays span
            // four frames. If shots is below shotFrames the divisor is 0 and the modulo throws.
            if (i % (shots / shotFrames) == 0) {
                yield return null;
            }
        }
    }
}
