/*
 * Pairs a primary and a secondary spell category into one serializable value that Unity can show
 * and save. Helpers roll a random pair, check that both halves name defined enum members (logging
 * an error otherwise), compare pairs field by field, and print a pair as its two names.
 */
using UnityEngine;
using System;

namespace BattleRoyale.Spells {
  [Serializable]
  public struct SpellType {
    [SerializeField]
    public SpellPrimaryType Primary;
    [SerializeField]
    public SpellSecondaryType Secondary;

    public SpellType(SpellPrimaryType _primary, SpellSecondaryType _secondary) {
      Primary = _primary;
      Secondary = _secondary;
    }

    /// <summary>
    /// UnityEngine.Random.Range with int arguments excludes the upper bound, so each half gets a
    /// value from 0 to the enum's member count minus one, cast to the enum.
    /// </summary>
    public static SpellType Random() {
        SpellPrimaryType primaryType = (SpellPrimaryType)UnityEngine.Random.Range(0, System.Enum.GetValues(typeof(SpellPrimaryType)).Length);
        SpellSecondaryType secondaryType = (SpellSecondaryType)UnityEngine.Random.Range(0, System.Enum.GetValues(typeof(SpellSecondaryType)).Length);
        return new SpellType(primaryType, secondaryType);
    }

    /// <summary>
    /// The three overloads run the same check on a struct, on two enums or on two raw ints. Each
    /// returns false if either half is not a defined member.
    /// </summary>
    public static bool IsValidType(SpellType _spellType) {
      bool valid = (
        Enum.IsDefined(typeof(SpellPrimaryType), _spellType.Primary) &&
        Enum.IsDefined(typeof(SpellSecondaryType), _spellType.Secondary)
      );
      if (!valid) {
        Debug.LogError("Type " + _spellType.ToString() + " does not exist. This likely occurs during network play between clients with different versions of the game.");
      }
      return valid;
    }

    public static bool IsValidType(SpellPrimaryType _spellPrimaryType, SpellSecondaryType _spellSecondaryType) {
      bool valid = (
        Enum.IsDefined(typeof(SpellPrimaryType), _spellPrimaryType) &&
        Enum.IsDefined(typeof(SpellSecondaryType), _spellSecondaryType)
      );
      if (!valid) {
        Debug.LogError("Type " + new SpellType(_spellPrimaryType, _spellSecondaryType).ToString() + " does not exist. This likely occurs during network play between clients with different versions of the game.");
      }
      return valid;
    }

    public static bool IsValidType(int _spellPrimaryType, int _spellSecondaryType) {
      bool valid = (
        Enum.IsDefined(typeof(SpellPrimaryType), _spellPrimaryType) &&
        Enum.IsDefined(typeof(SpellSecondaryType), _spellSecondaryType)
      );
      if (!valid) {
        // An undefined int still casts to the enum, and its ToString prints the number, so the log
        // shows something like "7" in place of a name.
        Debug.LogError("Type " + new SpellType((SpellPrimaryType)_spellPrimaryType, (SpellSecondaryType)_spellSecondaryType).ToString() + " does not exist. This likely occurs during network play between clients with different versions of the game.");
      }
      return valid;
    }

    public static bool operator == (SpellType s1, SpellType s2) {
      return (s1.Primary == s2.Primary && s1.Secondary == s2.Secondary);
    }

    public static bool operator != (SpellType s1, SpellType s2) {
      return (s1.Primary != s2.Primary || s1.Secondary != s2.Secondary);
    }

    public override bool Equals(object obj) {
      return base.Equals(obj);
    }

    private bool Equals(SpellType _spellType) {
      return (Primary == _spellType.Primary && Secondary == _spellType.Secondary);
    }

    /// <summary>
    /// The two enum hashes are summed, so swapping the values between the halves gives the same
    /// hash.
    /// </summary>
    public override int GetHashCode() {
      return Primary.GetHashCode() + Secondary.GetHashCode();
    }

    /// <summary>
    /// Joins the two enum names with a single space.
    /// </summary>
    public override string ToString() {
      return Primary.ToString() + " " + Secondary.ToString();
    }
  }
}
