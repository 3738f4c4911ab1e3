/*
 * Maps each item rarity to a color set on this asset in the editor. GetRarityColor switches on the
 * Rarity value and returns the matching field.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "BattleRoyale/Icon Colors", order = 1)]
public class IconColors : ScriptableObject
{
    public Color BasicColor;
    public Color NormalColor;
    public Color UniqueColor;
    public Color SuperColor;
    public Color ExtraordinaryColor;

    public Color GetRarityColor(Rarity _rarity)
    {
        switch (_rarity)
        {
            case Rarity.Basic:
                return BasicColor;
            case Rarity.Normal:
                return NormalColor;
            case Rarity.Unique:
                return UniqueColor;
            case Rarity.Super:
                return SuperColor;
            case Rarity.Extraordinary:
                return ExtraordinaryColor;
            // Any Rarity value without its own case, such as an out-of-range cast, falls back to
            // BasicColor.
            default:
                return BasicColor;
        }
    }

}
