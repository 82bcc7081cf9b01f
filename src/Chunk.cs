/*
 * Builds one block of the level as a 3D grid of Cell instances whose outer faces form a shell. The
 * exit properties cut openings in those faces, PlaceDecorators and PlaceChest dress open surfaces
 * using Perlin noise and random choice, and CombineMeshes merges active cells into the chunk's own
 * mesh. Generate must run first, because it creates the cells, the connectedTo list and the
 * material that the other members use. AddConnection keeps links between chunks symmetric.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Gallanix;

public class Chunk : MonoBehaviour {

	public Cell cellPrefab;

	public IntVector3 size;

	public IntVector3 position;

	/// <summary>
	/// Setting true deactivates the interior of the top face (y = size.y - 1) and keeps its edges;
	/// for size 5 that clears the 3 by 3 cells with x and z from 1 to 3. Setting false only stores
	/// the flag and reactivates nothing.
	/// </summary>
	public bool topExit {
		get {
			return _topExit;
		}
		set {
			_topExit = value;
			for (int x = 0; x < size.x; x ++) {
				for (int y = 0; y < size.y; y++) {
					for (int z = 0; z < size.z; z++) {
						if (y == size.y - 1 && value && x != 0 && y != 0 && z != 0 && x != size.x - 1 && z != size.z - 1) {
							cells[x, y, z].isActive = false;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same as topExit, for the bottom face at y = 0.
	/// </summary>
	public bool bottomExit {
		get {
			return _bottomExit;
		}
		set {
			_bottomExit = value;
			for (int x = 0; x < size.x; x ++) {
				for (int y = 0; y < size.y; y++) {
					for (int z = 0; z < size.z; z++) {
						if (y == 0 && value && x != 0 && z != 0 && x != size.x - 1 && y != size.y - 1 && z != size.z - 1) {
							cells[x, y, z].isActive = false;
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Same as topExit, for the left face at x = 0.
	/// </summary>
	public bool leftExit {
		get {
			return _leftExit;
		}
		set {
			_leftExit = value;
			for (int x = 0; x < size.x; x ++) {
				for (int y = 0; y < size.y; y++) {
					for (int z = 0; z < size.z; z++) {
						if (x == 0 && value && y != 0 && z != 0 && x != size.x - 1 && y != size.y - 1 && z != size.z - 1) {
							cells[x, y, z].isActive = false;
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Same as topExit, for the right face at x = size.x - 1.
	/// </summary>
	public bool rightExit {
		get {
			return _rightExit;
		}
		set {
			_rightExit = value;
			for (int x = 0; x < size.x; x ++) {
				for (int y = 0; y < size.y; y++) {
					for (int z = 0; z < size.z; z++) {
						if (x == size.x - 1 && value && x != 0 && y != 0 && z != 0 && y != size.y - 1 && z != size.z - 1) {
							cells[x, y, z].isActive = false;
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Same as topExit, for the front face at z = size.z - 1.
	/// </summary>
	public bool frontExit {
		get {
			return _frontExit;
		}
		set {
			_frontExit = value;
			for (int x = 0; x < size.x; x ++) {
				for (int y = 0; y < size.y; y++) {
					for (int z = 0; z < size.z; z++) {
						if (z == size.z - 1 && value && x != 0 && y != 0 && z != 0 && x != size.x - 1 && y != size.y - 1) {
							cells[x, y, z].isActive = false;
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Same as topExit, for the back face at z = 0.
	/// </summary>
	public bool backExit {
		get {
			return _backExit;
		}
		set {
			_backExit = value;
			for (int x = 0; x < size.x; x ++) {
				for (int y = 0; y < size.y; y++) {
					for (int z = 0; z < size.z; z++) {
						if (z == 0 && value && x != 0 && y != 0 && x != size.x - 1 && y != size.y - 1 && z != size.z - 1) {
							cells[x, y, z].isActive = false;
						}
					}
				}
			}
		}
	}
	bool _topExit;
	bool _bottomExit;
	bool _leftExit;
	bool _rightExit;
	bool _frontExit;
	bool _backExit;

	public void SetColor(Color c) {
		mat.color = c;
	}

    /// <summary>
    /// Middle cell by integer division; a size of 5 gives (2, 2, 2), and so does a size of 4.
    /// </summary>
    public Cell center {
        get { return cells[size.x/2, size.y / 2, size.z / 2]; }
    }

	/// <summary>
	/// Cell at y = 1, the layer just above the solid floor, centered in x and z.
	/// </summary>
	public Cell floorCenter {
		get { return cells[size.x/2, 1, size.z / 2]; }
	}

	public Direction direction;
	public bool criticalPath;

	public Material material;
	Material mat;

	public Cell[,,] cells;

	public List<Chunk> connectedTo;

	public float decoratorThreshold = -0.25f;
	public float damageThreshold = -0.3f;

	/// <summary>
	/// Keeps drawing random cells, each index from Nyx.Range(2, size - 2), until it finds an
	/// inactive one, so it returns only once it hits an empty cell.
	/// </summary>
	public Cell GetEmptyCell() {
		Cell c = cells[Nyx.Range(2, size.x - 2), Nyx.Range(2, size.y - 2), Nyx.Range(2, size.z - 2)];
		while (c.isActive) {
			c = cells[Nyx.Range(2, size.x - 2), Nyx.Range(2, size.y - 2), Nyx.Range(2, size.z - 2)];
		}
		return c;
	}

	public void Generate() {

		connectedTo = new List<Chunk>();
		cells = new Cell[size.x, size.y, size.z];

		// This per-chunk copy of the material goes to the chunk and all its cells, so SetColor
		// recolors this chunk without touching others.
		mat = new Material(Shader.Find("Unlit/Texture and Color"));
		mat.CopyPropertiesFromMaterial(material);
		GetComponent<MeshRenderer>().material = mat;



		float r = Nyx.value;

		for (int x = 0; x < size.x; x++) {
			for (int y = 0; y < size.y; y++) {
				for (int z = 0; z < size.z; z++) {
					cells[x, y, z] = Instantiate(cellPrefab, Vector3.zero, Quaternion.identity, transform);

					cells[x, y, z].position = new IntVector3(x, y, z);
					cells[x, y, z].transform.localPosition = new Vector3(x, y, z);
					cells[x, y, z].name = string.Format("Cell ({0}, {1}, {2})", x, y, z);

					cells[x, y, z].gameObject.GetComponent<MeshRenderer>().material = mat;
					// Cells on any of the six faces start active and form a closed shell; every
					// interior cell starts inactive.
					if (x == 0 || y == 0 || z == 0) {
						cells[x, y, z].isActive = true;
					}
					else if (x == size.x - 1 || y == size.y - 1 || z == size.z - 1) {
						cells[x, y, z].isActive = true;
					}
					else {
						cells[x, y, z].isActive = false;
					}
				}
			}
		}
	}

	/// <summary>
	/// Treats the top layer as covered, so a cell there never counts as having open space above.
	/// </summary>
	bool HasNeighborOnTop(Cell c) {
		IntVector3 p = c.position;
		if (p.y < size.y - 1) {
			return cells[p.x, p.y + 1, p.z].isActive;

		}
		return true;
	}

	/// <summary>
	/// Likewise, the bottom layer always counts as having a neighbor below.
	/// </summary>
	bool HasNeighborOnBottom(Cell c) {
		IntVector3 p = c.position;

		if (p.y > 0) {
			return cells[p.x, p.y - 1, p.z].isActive;
		}

		return true;
	}

	/// <summary>
	/// Merges the meshes of active cells tagged Level into this chunk's MeshFilter and hides those
	/// cells' renderers while leaving their colliders on.
	/// </summary>
	public void CombineMeshes() {
		var list = new List<MeshFilter>();
		for (int x = 0; x < size.x; x++) {
			for (int y = 0; y < size.y; y++) {
				for (int z = 0; z < size.z; z++) {
					if (cells[x, y, z].isActive) {
						// Placing each cell at world (x, y, z) makes its localToWorldMatrix a pure
						// grid offset, so the combined mesh fits the chunk's local space; the last
						// loop puts the cells back at local (x, y, z).
						cells[x, y, z].transform.position = new Vector3(x, y, z);
						list.Add(cells[x, y, z].GetComponent<MeshFilter>());
					}
				}
			}
		}

		CombineInstance[] combine = new CombineInstance[list.Count];

		for (int i = 0; i < list.Count; i++) {

			if (list[i].gameObject.CompareTag("Level")) {
				combine[i].mesh = list[i].sharedMesh;
				combine[i].transform = list[i].transform.localToWorldMatrix;
				list[i].gameObject.GetComponent<MeshRenderer>().enabled = false;
			}
		}

		var mFilter = gameObject.GetComponent<MeshFilter>();

		mFilter.mesh = new Mesh();
		mFilter.mesh.CombineMeshes(combine);
		mFilter.GetComponent<MeshRenderer>().enabled = true;

		for (int x = 0; x < size.x; x++) {
			for (int y = 0; y < size.y; y++) {
				for (int z = 0; z < size.z; z++) {
					if (cells[x, y, z].isActive) {
						cells[x, y, z].transform.localPosition = new Vector3(x, y, z);
					}
				}
			}
		}
	}

	/// <summary>
	/// Candidates are active cells that have open space above, no top decorator and no chest yet, so
	/// this belongs after PlaceDecorators.
	/// </summary>
	public void PlaceChest() {
		var chestCells = new List<Cell>();

		for (int x = 0; x < size.x; x++) {
			for (int y = 0; y < size.y; y++) {
				for (int z = 0; z < size.z; z++) {
					// Every cell needs a chest object assigned, since its active state is read
					// here.
					if (cells[x, y, z].isActive && !cells[x, y, z].hasTopDecorator && !cells[x, y, z].chest.gameObject.activeSelf) {
						if (!HasNeighborOnTop(cells[x, y, z])) {
							chestCells.Add(cells[x, y, z]);
						}
					}
				}
			}
		}

		if (chestCells.Count > 0) {
			// At most one chest is switched on per call.
			Nyx.Choice(chestCells).chest.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// For each top decorator type, in shuffled order, samples Perlin noise with a fresh random
	/// offset and gives that type to active cells with open space above and no decoration yet,
	/// where the noise is at or below decoratorThreshold; types earlier in the order claim cells
	/// first. Bottom decorators repeat this for cells open below.
	/// </summary>
	public void PlaceDecorators() {

		float offset = Nyx.Range(-100f, 100f);

		int[] order = Nyx.Shuffle(Enumerable.Range(0, cellPrefab.topDecorators.Length).ToArray());
		for (int l = 0; l < cellPrefab.topDecorators.Length; l++) {
			offset = Nyx.Range(-100f, 100f);
			for (int x = 0; x < size.x; x++) {
				for (int y = 0; y < size.y; y++) {
					for (int z = 0; z < size.z; z++) {
						// Dividing by 10 stretches the noise so that patches span several cells.
						float n = Noise.Perlin3D((x + offset)/10f, (y + offset)/10f, (z + offset)/10f, 1);
						if (!cells[x, y, z].hasTopDecorator && n <= decoratorThreshold && cells[x, y, z].isActive && !HasNeighborOnTop(cells[x, y, z])) {
							cells[x, y, z].topDecorators[order[l]].gameObject.SetActive(true);
							cells[x, y, z].hasTopDecorator = true;
						}
					}
				}
			}
		}

		order = Nyx.Shuffle(Enumerable.Range(0, cellPrefab.bottomDecorators.Length).ToArray());
		for (int l = 0; l < cellPrefab.bottomDecorators.Length; l++) {
			offset = Nyx.Range(-100f, 100f);
			for (int x = 0; x < size.x; x++) {
				for (int y = 0; y < size.y; y++) {
					for (int z = 0; z < size.z; z++) {
						float n = Noise.Perlin3D((x + offset)/10f, (y + offset)/10f, (z + offset)/10f, 1);

						if (!cells[x, y, z].hasBottomDecorator && n <= decoratorThreshold && cells[x, y, z].isActive && !HasNeighborOnBottom(cells[x, y, z])) {
							cells[x, y, z].bottomDecorators[order[l]].gameObject.SetActive(true);
							cells[x, y, z].hasBottomDecorator = true;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Adds the link in both directions; the Contains checks end the mutual calls after one round,
	/// and a null chunk is ignored.
	/// </summary>
	public void AddConnection(Chunk c) {
		if (c != null) {
			if (!connectedTo.Contains(c))
				connectedTo.Add(c);
			if (!c.connectedTo.Contains(this))
				c.AddConnection(this);
		}
	}
}
