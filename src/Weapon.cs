/*
 * Runs a weapon's firing cycle and pooled effects. Fire plays a rumble and a sound and starts a
 * recoil animation, and canFire blocks further shots until that animation returns the weapon to
 * rest. The laser and hit indicator pools are static, so every Weapon draws from and grows the
 * same lists, reusing a free entry before creating a new one. Start records the rest pose that
 * OnEnable, Reset and the animation return to.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class Weapon : MonoBehaviour {
	public static List<WeaponLaser> lasers;
	public static List<HitIndicator> hitIndicators;
	public HitIndicator hitIndicatorPrefab;
	public WeaponLaser laserPrefab;
	public Transform muzzlePoint;
	public float finalRot = 240;
	public float finalZ = 0.3f;
	private float startRot = 270;
	public Player player;
	float yRot;
	float zRot;
	float startZ = 0.8f;
	public int health = 10;
	public float lineWidth = 0.1f;
	public float delay = 0.5f;
	public LayerMask layerMask;
	public float range = 10;
	internal bool canFire = true;
	public LineRenderer lineRenderer;
	bool showLine = false;
	bool lineActive = false;
	Vector3[] linePoints;
	float elapsed = 0;
	public float damage;
	internal float dmg {
		get {
			return damage;
		}
	}
	/// <summary>
	/// Delay between shots, scaled by the player's fire rate modifier whenever a player exists.
	/// </summary>
	internal float fireDelay {
		get {
			if (Player.player != null)
				return delay * Player.player.fireRateModifier;
			else
				return delay;
		}
	}
	/// <summary>
	/// Fraction of fireDelay spent kicking back; the rest is spent returning to rest.
	/// </summary>
	[Range(0.0f, 1)]
	public float animSplit = 0.1f;
	public AudioClip sound;
	public float rumbleIntensity;

	public HitIndicator GetHitIndicator(Vector3 point) {
		if (hitIndicators == null)
			hitIndicators = new List<HitIndicator>();

		foreach (HitIndicator h in hitIndicators) {
			if (!h.gameObject.activeInHierarchy) {
				h.transform.position = point;
				h.gameObject.SetActive(true);
				return h;
			}
		}

		HitIndicator n = Instantiate(hitIndicatorPrefab, point, Quaternion.identity);
		hitIndicators.Add(n);
		return n;
	}

	/// <summary>
	/// Builds a path that starts at the muzzle and then visits each hit, so two hits give three
	/// points, and hands it to a free pooled laser or a new one.
	/// </summary>
	public WeaponLaser GetWeaponLaser(List<Vector3> hits) {

		Vector3[] points = new Vector3[hits.Count + 1];
		points[0] = muzzlePoint.position;

		int i = 1;
		foreach (Vector3 v in hits) {
			points[i] = v;
			i++;
		}

		if (lasers != null) {
			foreach (WeaponLaser l in lasers) {
				if (l.available) {
					l.Initialize(points);
					return l;
				}
			}
		} else {
			lasers = new List<WeaponLaser>();
		}

		WeaponLaser n = Instantiate(laserPrefab);
		n.Initialize(points);
		lasers.Add(n);
		return n;
	}

	/// <summary>
	/// Single-hit form, with a two-point path from the muzzle to the hit.
	/// </summary>
	public WeaponLaser GetWeaponLaser(Vector3 hit) {

		Vector3[] points = new Vector3[2];
		points[0] = muzzlePoint.position;
		points[1] = hit;

		if (lasers != null) {
			foreach (WeaponLaser l in lasers) {
				if (l.available) {
					l.Initialize(points);
					return l;
				}
			}
		}
		else {
			lasers = new List<WeaponLaser>();
		}

		WeaponLaser n = Instantiate(laserPrefab);
		n.Initialize(points);
		lasers.Add(n);
		return n;
	}

	public void Start() {
		startRot = transform.localRotation.eulerAngles.x;
		zRot = transform.localRotation.eulerAngles.z;
		yRot = transform.localRotation.eulerAngles.y;
		startZ = transform.localPosition.z;
	}

	public void OnEnable () {
		transform.localRotation = Quaternion.Euler(startRot, yRot, zRot);
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, startZ);
	}

	void Update(){
		// While showLine is set, waits out fireDelay and then empties the line renderer and clears
		// both line flags; elapsed is not reset here.
		if (showLine) {
			if (elapsed < fireDelay) {
				elapsed += Time.deltaTime;
			} else {
				lineRenderer.numPositions = 0;
				lineRenderer.SetPositions(new Vector3[0]);
				linePoints = null;
				showLine = false;
				lineActive = false;
			}
		}
	}

	public void SetColor(Color c) {
		GetComponent<MeshRenderer>().material.color = c;
	}

	/// <summary>
	/// Stops any running recoil and restores the rest pose, re-enabling the fire that an
	/// interrupted Animate would otherwise leave off.
	/// </summary>
	public virtual void Reset() {
		StopAllCoroutines();
		transform.localRotation = Quaternion.Euler(startRot, yRot, zRot);
		transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, startZ);
		canFire = true;
	}

	public virtual void Fire() {
		if (canFire) {
			canFire = false;
			RumbleManager.Rumble(rumbleIntensity, fireDelay * 0.5f);
			AudioManager.PlayClip(sound, true, false);
			StartCoroutine(Animate());
		}
	}

	public IEnumerator Animate() {

		// With delay 0.5, a modifier of 1 and animSplit 0.1, the kick takes 0.05 s and the return
		// takes 0.45 s.
		float firstPart = fireDelay * animSplit;
		float secondPart = fireDelay * (1f - animSplit);

		float timer = 0;

		while (timer <= firstPart) {
			timer += Time.deltaTime;
			transform.localRotation = Quaternion.Lerp(Quaternion.Euler(startRot, yRot, zRot), Quaternion.Euler(finalRot, yRot, zRot), timer / firstPart);
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, Mathf.Lerp(startZ, finalZ, timer / firstPart));
			yield return null;
		}

		timer = 0;

		while (timer <= secondPart) {
			timer += Time.deltaTime;
			transform.localRotation = Quaternion.Lerp(Quaternion.Euler(finalRot, yRot, zRot), Quaternion.Euler(startRot, yRot, zRot), timer / secondPart);
			transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, Mathf.Lerp(finalZ, startZ, timer / secondPart));
			yield return null;
		}

		// Firing is re-allowed only here, after both phases finish.
		canFire = true;

		yield break;
	}
}
