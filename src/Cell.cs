/*
 * Holds one voxel of a chunk's grid: setting isActive switches the attached BoxCollider and
 * MeshRenderer together, each fetched and cached on first use.
 */
using UnityEngine;

public class Cell : MonoBehaviour {

	BoxCollider collide;
	MeshRenderer rend;

	public bool isActive {
		get {
			return active;
		}
		set {
			active = value;
			SetCollider(active);
			SetRenderer(active);
		}
	}
	public bool hasTopDecorator;
	public Decorator[] topDecorators;

	public bool hasBottomDecorator;
	public Decorator[] bottomDecorators;
	public Chest chest;

	public IntVector3 position;
	public bool hasRoom;
	/// <summary>
	/// Backing field of isActive; assigning it directly leaves the collider and renderer unchanged.
	/// </summary>
	public bool active;

	void SetCollider(bool on) {
		if (collide == null)
			collide = GetComponent<BoxCollider>();

		collide.enabled = on;
	}

	void SetRenderer(bool on) {
		if (rend == null)
			rend = GetComponent<MeshRenderer>();

		rend.enabled = on;
	}
}
