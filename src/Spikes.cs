/*
 * Decorator that tints its shared material in the spike color.
 */
using UnityEngine;

public class Spikes : Decorator {

	void Start () {
		rend.sharedMaterial.color = GameSettings.spikeColor;
		base.Start();
	}
}
