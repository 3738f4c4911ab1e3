/*
 * Holds the settings for how a spell reacts when it collides with one type of object: whether it
 * hits, its collision behavior, whether it deals damage, and an optional stat-scaled bonus-damage
 * curve. Equality compares every field, and the curve is compared by reference. The hash adds up
 * the field hashes, so equal values give equal hashes.
 */
using System;
using UnityEngine;

namespace BattleRoyale.Spells
{
    [Serializable]
    public struct HitBehavior
    {
        #region Value Setup
            #region Appearance
                [Tooltip("Whether the spell reacts to collisions with this type of object")] public bool CanHit;
                [Tooltip("The behavior of the spell when it detects collision")] public SpellCollisionBehavior CollisionBehavior;
            #endregion

            #region Effects
                [Tooltip("Does the spell deal damage to this type of object?")] public bool Damages;
                #region Bonus Damage
                    [Tooltip("Does the spell deal bonus damage to this object?")] public bool DealsBonusDamage;
                    [Tooltip("The amount of bonus damage dealt.")] public AnimationCurve Graph_BonusDamage;
                    [Tooltip("What stat we are scaling by.")] public StatScalingParam SP_BonusDamage;
                #endregion
            #endregion
        #endregion

        #region Overrides
            #region ==,   && !=
                /// <summary>
                /// Compares the fields one by one and returns false at the first one that differs.
                /// It returns true only if all six match.
                /// </summary>
                public static bool operator == (HitBehavior h1, HitBehavior h2)
                {
                    if (h1.CanHit != h2.CanHit)
                        return false;
                    if (h1.CollisionBehavior != h2.CollisionBehavior)
                        return false;
                    if (h1.Damages != h2.Damages)
                        return false; 
                    if (h1.DealsBonusDamage != h2.DealsBonusDamage)
                        return false;
                    // Casting to object makes this a reference comparison. Two separate curves
                    // with identical keys count as different, while two nulls count as equal.
                    if ((object)h1.Graph_BonusDamage != (object)h2.Graph_BonusDamage)
                        return false;
                    // Uses StatScalingParam's own != operator.
                    if (h1.SP_BonusDamage != h2.SP_BonusDamage)
                        return false; 
                    return true;
                }
                public static bool operator != (HitBehavior h1, HitBehavior h2)
                {
                    // Defined as the negation of == so that the two operators can never disagree.
                    return !(h1 == h2);
                }
                /// <summary>
                /// A null or non-HitBehavior argument gives false. A boxed HitBehavior is unboxed
                /// into _other and passed to the private overload.
                /// </summary>
                public override bool Equals(object obj) => obj is HitBehavior _other && Equals(_other);
                private bool Equals(HitBehavior _hitBehavior)
                {
                    // Routes through == so that Equals and the operators share one definition of
                    // equality.
                    return this == _hitBehavior;
                }
            #endregion
            /// <summary>
            /// Summing makes the hash ignore which field holds which value. A null
            /// Graph_BonusDamage, as in a default value, counts as 0.
            /// </summary>
            public override int GetHashCode()
                => CanHit.GetHashCode()
                    + CollisionBehavior.GetHashCode()
                    + Damages.GetHashCode()
                    + DealsBonusDamage.GetHashCode()
                    + (((object)Graph_BonusDamage != null) ? Graph_BonusDamage.GetHashCode() : 0)
                    + SP_BonusDamage.GetHashCode(); // StatScalingParam
        #endregion
    }
}
