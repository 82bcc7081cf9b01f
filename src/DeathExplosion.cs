/*
 * Explode tints the particle system's start color and destroys the object twenty seconds later.
 */
using UnityEngine;

public class DeathExplosion : MonoBehaviour {

	ParticleSystem particleSys;

	public void Explode(Color c) {
		particleSys = GetComponent<ParticleSystem>();

		var main = particleSys.main;
		main.startColor = c;

		Destroy(gameObject, 20);
	}
}
