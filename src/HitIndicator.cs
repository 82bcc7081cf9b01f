/*
 * Pooled hit effect: it takes the player color in Start and deactivates itself 0.1 s after each
 * enable, so Weapon.GetHitIndicator can reuse it.
 */
using UnityEngine;
using System.Collections;

public class HitIndicator : MonoBehaviour {

	public ParticleSystem particleSys;

	void Start() {
		var main = particleSys.main;
		main.startColor = GameSettings.playerColor;
		StartCoroutine(Deactivate());
	}

	private void OnEnable() {
		StartCoroutine(Deactivate());

	}

	IEnumerator Deactivate() {
		yield return new WaitForSeconds(0.1f);
		gameObject.SetActive(false);
	}
}
