/*
 * Tints the skybox once, then turns it one degree every spinRate frames and wraps at 360; with
 * spinRate 5 that is one degree per five frames.
 */
using UnityEngine;

public class SkyboxAnimator : MonoBehaviour {

	public Skybox skybox;

	int rotation;
	int spin;

	public int spinRate = 5;

	void Start() {
		skybox.material.SetColor("_Tint", GameSettings.levelColor);
	}

	void Update() {
		spin++;
		if (spin % spinRate == 0) {
			rotation++;
			rotation = rotation % 360;
			skybox.material.SetInt("_Rotation", rotation);
		}
	}
}
