/// <summary>
/// The six ways a chunk's exits face.
/// </summary>
public enum Direction
{
    Up,
    Down,
    Left,
    Right,
    Forward,
    Back
}
