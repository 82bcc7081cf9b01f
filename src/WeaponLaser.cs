/*
 * Pooled shot line: Initialize draws the given path at full width and marks it busy, and Update
 * shrinks the width linearly to zero over lineTime, then marks it available again.
 */
using UnityEngine;

public class WeaponLaser : MonoBehaviour {

	public LineRenderer lineRenderer;
	public bool available = true;

	public float lineWidth = 0.1f;
	public float lineTime = 0.1f;

	float elapsed = 0;

	void Update() {
		// With lineWidth 0.1 and lineTime 0.1 the width is 0.05 after 0.05 s; once Lerp reaches 0
		// the shrinking stops.
		if (lineRenderer.widthCurve.keys[0].value > 0) {
			lineRenderer.widthCurve = new AnimationCurve (new Keyframe(0, Mathf.Lerp(lineWidth, 0, elapsed/lineTime)));
			elapsed += Time.deltaTime;
		}
		else
			available = true;
	}

	public void Initialize(Vector3[] points) {
		lineRenderer.numPositions = points.Length;
		lineRenderer.widthCurve = new AnimationCurve (new Keyframe(0, lineWidth));
		lineRenderer.material.color = GameSettings.playerColor;
		lineRenderer.SetPositions(points);
		available = false;
		elapsed = 0;
	}
}
