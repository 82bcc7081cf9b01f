/*
 * Base pickup dropped into the level. Each frame it is pulled toward the player when within
 * suckDistance and the line to the player is not blocked, and touching an object tagged Player
 * calls Pickup, which subclasses extend. A despawn coroutine started in Start hides it after
 * timeTilDespawn seconds, flickering near the end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Drop : MonoBehaviour {

	public float dropChance = 0.5f;

	public int minNumber = 1;
	public int maxNumber = 1;

	public float suckSpeed = 20;
	public float suckDistance = 5;
	public float timeTilDespawn = 5;
	public float flickerPercentage = 0.2f;
	public float flickerMod = 2;
	public AudioClip pickupSound;
	internal SphereCollider collide;
	internal Rigidbody rigid;
	internal MeshRenderer rend;

	internal void Start () {
		collide = GetComponent<SphereCollider>();
		rigid = GetComponent<Rigidbody>();
		rend = GetComponent<MeshRenderer>();

		StartCoroutine(Despawn());
	}

	internal void Update() {
		if (Exit.exitOpen) {
			// Once the exit opens, every drop is pulled from any distance.
			suckDistance = Mathf.Infinity;
		}

		// The linecast tests every layer except layer 9.
		if (Vector3.Distance(transform.position, Player.position) <= suckDistance && !Physics.Linecast(transform.position, Player.position, ~(1 << 9))) {
			rigid.mass = 0;
			transform.position = Vector3.MoveTowards(transform.position, Player.position, suckSpeed * Time.deltaTime);
		} else {
			rigid.mass = 1;
		}
	}

	internal void OnCollisionEnter(Collision collision) {
		if (collision.gameObject.CompareTag("Player")) {
			Pickup(collision.gameObject.GetComponent<Player>());
		}
	}

	public virtual float GetDropChance () {
		return Mathf.Clamp(dropChance * Perk.dropChanceMultiplier, 0, 1);
	}

	public virtual void Pickup(Player player) {
		AudioManager.PlayClip(pickupSound, true, false);
		gameObject.SetActive(false);
	}

	IEnumerator Despawn() {
		float time = timeTilDespawn;

		int flickerFrames = 0;

		while (time > 0) {
			time -= Time.deltaTime;

			// Toggles visibility every flickerMod frames during the final flickerPercentage of the
			// lifetime; with 5 s and 0.2 it flickers through the last 1 s, every second frame.
			if (flickerFrames % flickerMod == 0 && time <= timeTilDespawn * flickerPercentage) {
				rend.enabled = !rend.enabled;
			}
			flickerFrames++;

			yield return null;
		}
		gameObject.SetActive(false);
	}
}
