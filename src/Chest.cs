/*
 * Sets up a chest that tints its renderers, turns to a random right-angle facing, and opens once
 * the player comes within openDistance or the exit opens. Opening is a coroutine that swings the
 * lid and turns the chest toward the player over openTime. It then spawns the objects of one
 * randomly chosen ChestContents entry around spawnPoint inside the level.
 */
using UnityEngine;
using System.Collections;
using Gallanix;

[System.Serializable]
public class ChestContents {
	public GameObject[] contents;
}

public class Chest : MonoBehaviour {

	public Transform lid;
	public Transform chest;
	private bool opened;
	public Transform spawnPoint;

	public ChestContents[] possibleContents;
	public Vector3 lidOpenRotation;
	public float openTime = 0.2f;
	public float openDistance = 0.5f;
	public MeshRenderer[] rends;

	Quaternion lidStartRotation;

	float[] rots = new float[] { 0, 90, 180, 270 };

	void Start () {
		foreach (MeshRenderer r in rends) {
			r.material.color = GameSettings.chestColor;
		}

		lidStartRotation = lid.transform.localRotation;

		transform.localRotation = Quaternion.Euler(0, Nyx.Choice(rots), 0);
	}

	void Update () {
		if (!opened) {
			// OpenChest sets opened before its first yield, so this starts the coroutine only
			// once.
			if (Vector3.Distance(transform.position, Player.position) <= openDistance || Exit.exitOpen) {
				StartCoroutine(OpenChest());
			}
		}
	}

	public IEnumerator OpenChest() {
		var toPlayer = Quaternion.LookRotation((Player.position - transform.position).normalized);
		var look = Quaternion.Euler(transform.rotation.x, toPlayer.eulerAngles.y + 90, transform.rotation.z);
		var start = transform.rotation;
		opened = true;
		float elapsed = 0;
		while (elapsed < openTime) {
			elapsed += Time.deltaTime;
			lid.localRotation = Quaternion.Lerp(lidStartRotation, Quaternion.Euler(lidOpenRotation), elapsed / openTime);
			transform.rotation = Quaternion.Lerp(start, look, elapsed / openTime);
			yield return null;
		}
		lid.localRotation = Quaternion.Euler(lidOpenRotation);
		ChestContents contents = Nyx.Choice(possibleContents);
		foreach (GameObject g in contents.contents) {
			// Each object lands at a random offset within a unit sphere of spawnPoint, parented to
			// the level.
			Instantiate(g, spawnPoint.position + Nyx.InsideUnitSphere, Quaternion.identity, Level.level.transform);
		}
	}
}
