/// <summary>
/// The kinds of block the build wand can place. Build sends the value as a byte, so it must stay
/// within 0 to 255.
/// </summary>
public enum BlockType
{
    Floor
}
