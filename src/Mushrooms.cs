/*
 * Decorator tinted, along with its broken chunks, in the mushroom color.
 */
using UnityEngine;

public class Mushrooms : Decorator {

	void Start () {
		rend.sharedMaterial.color = GameSettings.mushroomColor;
		chunkColor = GameSettings.mushroomColor;
		base.Start();
	}
}
