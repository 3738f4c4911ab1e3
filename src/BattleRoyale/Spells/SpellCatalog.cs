namespace BattleRoyale.Spells
{
    using UnityEngine;

    /// <summary>
    /// The one catalog of the game's spells, looked up by type. It is the asset "SpellCatalog" in
    /// Resources, over the SpellList every wand and spell shares.
    /// </summary>
    [CreateAssetMenu(fileName = "SpellCatalog", menuName = "BattleRoyale/Spell Catalog", order = 0)]
    public class SpellCatalog : ScriptableObject
    {
        public SpellList SpellList;

        /// <summary>
        /// The catalog asset, or null when Resources holds none.
        /// </summary>
        public static SpellCatalog GetCatalog()
        {
            return Resources.Load("SpellCatalog", typeof(SpellCatalog)) as SpellCatalog;
        }

        public bool ContainsSpellOfType(SpellPrimaryType _primary, SpellSecondaryType _secondary)
        {
            return GetSpellOfType(_primary, _secondary) != null;
        }

        /// <summary>
        /// The first listed spell of that type, or null.
        /// </summary>
        public Spell GetSpellOfType(SpellPrimaryType _primary, SpellSecondaryType _secondary)
        {
            if (!SpellList)
            {
                return null;
            }

            foreach (Spell _spell in SpellList.Spells)
            {
                if (_spell != null && _spell.Type == new SpellType(_primary, _secondary))
                {
                    return _spell;
                }
            }

            return null;
        }
    }
}
