/*
 * Piercing hitscan weapon. One ray from the screen centre damages every non-player actor along it,
 * up to the first Level-tagged object. It then draws a laser through the hit points.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Railgun : Weapon {
    public override void Fire() {
        if (canFire) {
            Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 2f, 0));
            RaycastHit[] hits = Physics.RaycastAll(ray, range, layerMask);

            // RaycastAll returns hits in no set order, so they are sorted by distance from the
            // weapon before the Level break is applied.
            hits = hits.OrderBy(h => Vector3.Distance(h.point, transform.position)).ToArray();
            List<Vector3> points = new List<Vector3>();

            foreach(RaycastHit hit in hits) {
                GetHitIndicator(hit.point);
                GameObject obj = hit.transform.gameObject;
                points.Add(hit.point);
                if(obj.CompareTag("Level")) {
                    break;
                }
                Actor act = obj.GetComponent<Actor>();
                if (act != null && !obj.CompareTag("Player")) {
                    act.TakeDamage(dmg, transform.position);
                }
            }

            if(hits.Length > 0) {
                GetWeaponLaser(points);
            } else {
                // With no hits, the laser ends range units ahead along the parent's forward.
                points.Add(transform.position + transform.parent.forward * range);
                GetWeaponLaser(points);
            }
        }
        base.Fire();
    }
}
