/// <summary>
/// The kinds of item a player can hold in inventory slots 0-4.
/// </summary>
public enum ItemType
{
    Wand,
    Potion
}
