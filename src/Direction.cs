/// <summary>
/// The side of a grid node a block takes up. A floor lies on the node's Down side.
/// </summary>
public enum Direction
{
    Down
}
