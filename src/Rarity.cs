/// <summary>
/// How rare an item is, from the grey Basic to the gold Extraordinary. The values run 0-4 without
/// gaps: spells read their stat curves at (int)Rarity / 4.
/// </summary>
public enum Rarity
{
    Basic,
    Normal,
    Unique,
    Super,
    Extraordinary
}
