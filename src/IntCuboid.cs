/// <summary>
/// A box of cells from (x1, y1, z1) up to, not including, (x2, y2, z2). A class, so Caves can move
/// a room in place and compare rooms by reference.
/// </summary>
public class IntCuboid
{
    public int x1, y1, z1;
    public int x2, y2, z2;

    public IntCuboid(int x, int y, int z, int w, int h, int d)
    {
        x1 = x;
        y1 = y;
        z1 = z;
        x2 = x + w;
        y2 = y + h;
        z2 = z + d;
    }

    public IntVector3 center
    {
        get { return new IntVector3((x1 + x2) / 2, (y1 + y2) / 2, (z1 + z2) / 2); }
    }

    /// <summary>
    /// True when the boxes overlap or touch face to face, so a room always meets itself.
    /// </summary>
    public bool Intersects(IntCuboid other)
    {
        return x1 <= other.x2 && other.x1 <= x2 && y1 <= other.y2 && other.y1 <= y2 && z1 <= other.z2 && other.z1 <= z2;
    }
}
