/*
 * Decorator tinted in the crystal color, which its broken chunks also use.
 */
using UnityEngine;

public class Crystal : Decorator {

	void Start () {
		base.Start();
		rend.sharedMaterial.color = GameSettings.crystalColor;
		chunkColor = GameSettings.crystalColor;
	}
}
