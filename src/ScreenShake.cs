/*
 * Component with empty Start and Update, so it adds no behavior.
 */
using UnityEngine;

public class ScreenShake : MonoBehaviour {

	void Start () {
	}

	void Update () {
	}
}
