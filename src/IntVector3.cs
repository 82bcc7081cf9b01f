using System;
using UnityEngine;

/// <summary>
/// A whole-cell grid position, such as a cell's index in its level or chunk.
/// </summary>
[Serializable]
public struct IntVector3
{
    public int x;
    public int y;
    public int z;

    public IntVector3(int x, int y, int z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public Vector3 Vector3
    {
        get { return new Vector3(x, y, z); }
    }
}
