namespace BattleRoyale.Spells
{
    // SpellType.Random draws these by index, so every enum here runs from 0 without gaps.

    /// <summary>
    /// The main category of a spell. Only barriers and non-barriers interact with each other.
    /// </summary>
    public enum SpellPrimaryType
    {
        Projectile,
        Barrier
    }

    /// <summary>
    /// The variant of a spell within its primary type.
    /// </summary>
    public enum SpellSecondaryType
    {
        Standard,
        Heavy
    }

    /// <summary>
    /// What a spell does when it touches a player, a wall or a barrier.
    /// </summary>
    public enum SpellCollisionBehavior
    {
        Normal,
        PassesThrough,
        DestroyedOnHit,
        BouncesOff,
        HaltsAt,
        SticksTo,
        SnapsToCenter
    }

    /// <summary>
    /// The value a stat curve is read at: 0 (None), the rarity, or the mana charged.
    /// </summary>
    public enum StatScalingParam
    {
        None,
        Rarity,
        ManaCharged
    }

    /// <summary>
    /// The direction a hit player is pushed in.
    /// </summary>
    public enum SpellForceDirection
    {
        LocalForward,
        LocalBackward,
        GlobalUp,
        CenterIn,
        CenterOut
    }

    /// <summary>
    /// Whether a spell turns towards its target in flight.
    /// </summary>
    public enum SpellTargettingBehavior
    {
        None,
        TrackTarget
    }

    /// <summary>
    /// How holding the fire input affects a spell. CannotCharge and FireAtMin fire at once for the
    /// wand's mana cost; ChargeAndRelease gathers mana while held and fires it on release.
    /// </summary>
    public enum ChargingBehavior
    {
        CannotCharge,
        FireAtMin,
        ChargeAndRelease
    }
}
