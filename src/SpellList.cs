/*
 * Asset holding a serialized array of Spell definitions.
 */
using UnityEngine;
using BattleRoyale.Spells;

public class SpellList : ScriptableObject
{
    public Spell[] Spells;
}
