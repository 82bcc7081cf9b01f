using UnityEngine;
using Gallanix;

public class Decorator : MonoBehaviour {

	public MeshRenderer rend;

	internal Color chunkColor;

	public GameObject chunkPrefab;

	public float sizeRange = 0.05f;

	public float destroyChance = 0.5f;

	public float minChunkScale = 0.1f;
	public float maxChunkScale = 0.5f;
	public int minChunks = 5;
	public int maxChunks = 10;

	Vector3[] rotations = new Vector3[] { new Vector3(0, 0, 0), new Vector3(0, 90, 0), new Vector3(0, 180, 0), new Vector3(0, 270, 0) };

	/// <summary>
	/// By destroyChance, breaks into minChunks to maxChunks - 1 copies of chunkPrefab around the
	/// decoration, in the level, each scaled within the chunk scale range and tinted chunkColor.
	/// </summary>
	public void Damage() {
		if (Nyx.value < destroyChance) {
			for (int i = 0, count = Nyx.Range(minChunks, maxChunks); i < count; i++) {
				GameObject chunk = Instantiate(chunkPrefab, transform.position + Nyx.InsideUnitSphere * 0.5f, Quaternion.identity, Level.level.transform);
				float scale = Nyx.Range(minChunkScale, maxChunkScale);
				chunk.transform.localScale = new Vector3(scale, scale, scale);
				chunk.GetComponent<MeshRenderer>().material.color = chunkColor;
			}
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Applies a random quarter-turn about y and adds a uniform scale jitter. For example, ±0.05
	/// turns scale 1 into 0.95–1.05.
	/// </summary>
	internal void Start() {
		transform.localRotation = Quaternion.Euler(Nyx.Choice(rotations));

		float jitter = Nyx.Range(-sizeRange, sizeRange);

		transform.localScale += new Vector3(jitter, jitter, jitter);
    }
}
