/*
 * Spell is a Unity ScriptableObject asset that holds one spell's type, prefab, stats, four default
 * colors and two audio clips. The constructor fills in defaults. The ! operator reports null or
 * invalid-type spells. GetHashCode sums member hashes, and ToString builds a readable label.
 */
namespace BattleRoyale.Spells
{
    using UnityEngine;

    [System.Serializable]
    [CreateAssetMenu(fileName = "New Spell", menuName = "BattleRoyale/Spell", order = 1)]
    public class Spell : ScriptableObject
    {
        [Header("Name and Category")]
        [SerializeField]
        public new string Name;
        [SerializeField]
        public SpellType Type;

        [Header("Prefab and Stats")]
        [SerializeField]
        public GameObject SpellPrefab;
        [SerializeField]
        public SpellStats Stats;

        [Header("Default Colors")]
        [SerializeField]
        public Color defaultColor1;
        [SerializeField]
        public Color defaultColor2;
        [SerializeField]
        public Color defaultColor3;
        [SerializeField]
        public Color defaultColor4;

        [Header("Audio")]
        [SerializeField]
        public AudioClip wandFire;
        [SerializeField]
        public AudioClip spellTravel;

        public Spell(SpellType _type, GameObject _spellPrefab, string _name = "", SpellStats _stats = null, Color _pc1 = new Color(), Color _pc2 = new Color(), Color _pc3 = new Color(), Color _pc4 = new Color())
        {
            // An empty _name takes the prefab's name, so _spellPrefab must be set in that case.
            Name = (_name == "") ? _spellPrefab.name : _name;
            Type = _type;
            SpellPrefab = _spellPrefab;
            Stats = _stats;

            // new Color() is (0,0,0,0), so an omitted color is replaced with an opaque default.
            // For example, omitting _pc2 gives grey (0.5,0.5,0.5,1). An explicitly passed
            // transparent black is replaced the same way.
            defaultColor1 = (_pc1 == new Color()) ? new Color(1.0f, 1.0f, 1.0f, 1.0f) : _pc1;
            defaultColor2 = (_pc2 == new Color()) ? new Color(0.5f, 0.5f, 0.5f, 1.0f) : _pc2;
            defaultColor3 = (_pc3 == new Color()) ? new Color(1.0f, 1.0f, 1.0f, 1.0f) : _pc3;
            defaultColor4 = (_pc4 == new Color()) ? new Color(0.25f, 0.25f, 0.25f, 1.0f) : _pc4;
        }

        public static bool operator !(Spell s)
        {
            // Spell is a UnityEngine.Object, so this comparison uses Unity's equality and also
            // treats a destroyed asset as null.
            if (s == null) return true;

            return !SpellType.IsValidType(s.Type);
        }

        public override int GetHashCode()
        {
            // Addition is order-independent, so swapping two default colors leaves the hash
            // unchanged.
            return Type.GetHashCode() 
                + ((SpellPrefab != null) ? SpellPrefab.GetHashCode() : 0) 
                + ((Stats != null) ? Stats.GetHashCode() : 0)
                + defaultColor1.GetHashCode()
                + defaultColor2.GetHashCode()
                + defaultColor3.GetHashCode()
                + defaultColor4.GetHashCode()
                + (((object)wandFire != null) ? wandFire.GetHashCode() : 0)
                + (((object)spellTravel != null) ? spellTravel.GetHashCode() : 0);
        }

        public override string ToString()
        {
            // Only an empty Name falls back; a null Name is returned as is, and a null prefab
            // leaves the type alone.
            return (Name != "") ? Name : Type.ToString() + (SpellPrefab ? " " + SpellPrefab.name : "");
        }

        public Color[] GetDefaultColors()
        {
            // Each call builds a new array of Color structs, so changing its entries leaves the
            // fields untouched.
            Color[] colors = new Color[] { defaultColor1, defaultColor2, defaultColor3, defaultColor4 };
            return colors;
        }
    }
}
