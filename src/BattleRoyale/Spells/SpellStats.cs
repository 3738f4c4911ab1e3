/*
 * Defines the asset type that spells read their rules, life and range limits, charging, base
 * values, over-time multipliers and hit behaviours from. New assets are made from the editor's
 * Create menu. It has no methods, so each value means only what the code reading the asset does
 * with it.
 */
namespace BattleRoyale.Spells
{
    using UnityEngine;

    /// <summary>
    /// The configurable stat block of a spell. Base values are curves read at 0, at the rarity or at
    /// the mana charged (the SP_ parameters); the over-time curves multiply them along the spell's
    /// life or range, so a curve at 1 leaves the base unchanged.
    /// </summary>
    [CreateAssetMenu(fileName = "New Spell Stats", menuName = "BattleRoyale/Spell Stats", order = 2)]
    public class SpellStats : ScriptableObject
    {
        [Header("Rules")]
        [Tooltip("Can the spell hurt or push the player who cast it?")] public bool CanHitOwner;
        [Tooltip("Does the spell hit again every half second while touching something?")] public bool CanHitRepeatedly;
        [Tooltip("Does the spell follow the ground?")] public bool TravelOverTerrain;
        [Tooltip("Is the spell stopped by the ground instead of following it?")] public bool DestroyedByTerrain;
        [Tooltip("Degrees per second the nose turns down, and the rigidbody's mass; 0 turns gravity off")] public float GravityFactor;

        [Header("Life and Range")]
        public bool LimitLifespan;
        [Tooltip("Return the spell to its wand when its lifetime ends (else it stops)")] public bool CacheAtLifetime;
        public bool LimitRange;
        [Tooltip("Return the spell to its wand when its range is used up (else it stops)")] public bool CacheAtRange;

        [Header("Charging")]
        public ChargingBehavior ChargingBehavior;
        /// <summary>
        /// A new asset starts with room for 100 mana in one charge. Every curve below is set per
        /// asset.
        /// </summary>
        [Tooltip("The mana a charge can hold")] public float MaxChargeValue = 100f;
        /// <summary>
        /// An AnimationCurve with no keys evaluates to 0 in Unity, so a new asset's wand costs no
        /// mana until keys are added.
        /// </summary>
        [Tooltip("Mana the wand spends per shot, read at the wand's rarity")] public AnimationCurve Graph_ManaCost = new AnimationCurve();

        [Header("Base Values")]
        public AnimationCurve Graph_BaseDamage = new AnimationCurve();
        public StatScalingParam SP_BaseDamage;
        public AnimationCurve Graph_BasePushForce = new AnimationCurve();
        public StatScalingParam SP_PushForce;
        public SpellForceDirection ForceDirection;
        public AnimationCurve Graph_BaseSpeed = new AnimationCurve();
        public StatScalingParam SP_BaseSpeed;
        public AnimationCurve Graph_BaseSize = new AnimationCurve();
        public StatScalingParam SP_BaseSize;
        public AnimationCurve Graph_Lifetime = new AnimationCurve();
        public StatScalingParam SP_Lifetime;
        public AnimationCurve Graph_Range = new AnimationCurve();
        public StatScalingParam SP_Range;
        public SpellTargettingBehavior TargettingBehavior;
        public AnimationCurve Graph_BaseTrackingRate = new AnimationCurve();
        public StatScalingParam SP_TrackingRate;

        [Header("Over Time (multipliers)")]
        public AnimationCurve Graph_DamageOverTime = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public AnimationCurve Graph_PushForceOverTime = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public AnimationCurve Graph_SizeOverTime = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public AnimationCurve Graph_SpeedOverTime = AnimationCurve.Linear(0f, 1f, 1f, 1f);
        public AnimationCurve Graph_TrackingRateOverTime = AnimationCurve.Linear(0f, 1f, 1f, 1f);

        [Header("Hit Behaviors")]
        public HitBehavior PlayerBehavior;
        public HitBehavior WallBehavior;
        public HitBehavior BarrierBehavior;
    }
}
