/*
 * Drives the spell system through whole-scene scenarios on top of PlayerScene: each test tunes the
 * shared SpellStats, arms the player with a wand through Armed, fires through Shoot or held input,
 * and then fakes trigger contacts with Hit. Frames and EngineHost.RunSeconds then advance time,
 * and the tests check health, mana, physics and activity. The constructor's stats are the baseline
 * every test mutates: cost 10 to 50 over rarity, damage 20, speed 10, size 1, and players hittable
 * for damage. Online scenarios use PhotonStandIn to seat a remote player, record sent RPCs and
 * deliver incoming ones.
 */
using System.Linq;
using BattleRoyale.Spells;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SpellTests : PlayerScene
{
    /// <summary>
    /// The second player, standing 3 units ahead of the caster along +z, so spells fired along the
    /// default aim reach it.
    /// </summary>
    readonly PlayerBase victim;
    /// <summary>
    /// Each test gets a new SpellTests instance, so mutations made by one test never leak into
    /// another.
    /// </summary>
    readonly SpellStats stats = ScriptableObject.CreateInstance<SpellStats>();

    public SpellTests()
    {
        victim = MakePlayer("Victim", new Vector3(0, 1, 3));
        // Rarities are sampled along this curve in quarter steps, as the later comments show:
        // Unique at 0.5 costs 30, and Super at 0.75 costs 40.
        stats.Graph_ManaCost = AnimationCurve.Linear(0, 10, 1, 50);   // Basic 10 ... Extraordinary 50
        stats.Graph_BaseDamage = Flat(20);
        stats.Graph_BaseSpeed = Flat(10);
        stats.Graph_BaseSize = Flat(1);
        stats.PlayerBehavior = new HitBehavior { CanHit = true, Damages = true };
    }

    /// <summary>
    /// A curve with the same value at both ends, so the stat ignores whatever parameter scales it.
    /// </summary>
    static AnimationCurve Flat(float value) { return AnimationCurve.Linear(0, value, 1, value); }

    static GameObject SpellPrefab(SpellPrimaryType type)
    {
        // SpellBase is added with a SphereCollider, so the spell has a collider; the Rigidbody the
        // tests read later is never added here.
        var prefab = new GameObject("Bolt", typeof(SphereCollider), typeof(SpellBase));
        prefab.GetComponent<SpellBase>().PrimaryType = type;
        // EngineHost.MakePrefab turns the scene object into a prefab that wands and Instantiate
        // can clone.
        return EngineHost.MakePrefab(prefab);
    }

    // The player picks up a wand of that rarity casting a red Projectile "Bolt" with the test's stats.
    NewWandScript Armed(Rarity rarity = Rarity.Basic)
    {
        // A red Projectile/Standard spell that uses the shared stats, so edits a test makes before
        // calling Armed shape what the wand fires.
        var spell = new Spell(new SpellType(SpellPrimaryType.Projectile, SpellSecondaryType.Standard),
            SpellPrefab(SpellPrimaryType.Projectile), "Bolt", stats, Color.red);
        // The PhotonView and the wand settings are set in the setup callback, so they are in place
        // when the wand object is placed.
        var wand = Ground<NewWandScript>("Wand", Vector3.zero, w => { w.gameObject.AddComponent<PhotonView>(); w.Rarity = rarity; w.Spell = spell; });
        // One frame passes so the wand settles on the ground before the pickup sequence runs.
        Frames(1);
        Press(KeyCode.LeftAlt);
        PickUp(wand);
        // Mana is refilled after pickup, so every cost check starts from exactly 100.
        player.Mana = 100;
        return wand;
    }

    SpellBase Shoot(NewWandScript wand)
    {
        // Pressing and then releasing fires with no charge time, unless the stats charge on
        // release.
        wand.FireWand();
        wand.EndFireWand(false);
        // Two frames let the cast spawn the spell before the lookup.
        Frames(2);
        // Single fails if the wand produced no spell or more than one, which also guards the cache
        // from duplicating instances.
        return Object.FindObjectsOfType<SpellBase>().Single(s => s.SourceWand == wand);
    }

    /// <summary>
    /// Calls the spell's trigger handler directly with the target's collider, so hits are tested
    /// without relying on physics overlap.
    /// </summary>
    static void Hit(SpellBase spell, Component other) { spell.gameObject.SendMessage("OnTriggerEnter", other.GetComponent<Collider>()); }

    static void Near(Vector3 expected, Vector3 actual) { Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual); }

    // Fire1 casts the wand's spell along the aim for the wand's mana; the spell hits the other
    // player through ProjectileHit, goes back to the wand and flies again on the next cast.
    [Fact]
    public void WandFiresASpellThatHitsAPlayerAndFliesAgainFromTheCache()
    {
        // With DestroyedOnHit the spell is deactivated after the hit, not destroyed, and that is
        // what lets it come back from the cache below.
        stats.PlayerBehavior.CollisionBehavior = SpellCollisionBehavior.DestroyedOnHit;
        var wand = Armed(Rarity.Unique);
        EngineHost.HoldButton("Fire1");
        Frames(3);
        // Cost 30 at 0.5 on the 10-to-50 curve, so 100 - 30 = 70.
        Assert.Equal(70f, player.Mana, 2);   // Unique: the cost curve at 2/4
        var spell = Object.FindObjectOfType<SpellBase>();
        // The spawned instance carries a numbered name.
        Assert.Equal("Bolt_1", spell.name);
        Assert.Same(wand, spell.SourceWand);
        Assert.Equal(player.photonView.ViewID, spell.OwnerViewID);
        Assert.Equal(Rarity.Unique, spell.Rarity);
        Assert.Equal(Color.red, spell.SpellColor1);
        Near(new Vector3(0, 0, 10), spell.GetComponent<Rigidbody>().velocity);

        // Damage 20 from the flat curve leaves the victim at 100 - 20 = 80.
        Hit(spell, victim);
        Assert.Equal(80f, victim.Health);
        Assert.False(spell.gameObject.activeSelf);

        EngineHost.ReleaseButton("Fire1");
        // Thirty frames with the button released pass before the next cast.
        Frames(30);
        player.Mana = 100;
        EngineHost.HoldButton("Fire1");
        Frames(2);
        Assert.True(spell.gameObject.activeSelf);
        // The second cast reactivates the same instance instead of spawning another, and charges
        // the full 30 mana again.
        Assert.Single(Object.FindObjectsOfType<SpellBase>());
        Assert.Equal(70f, player.Mana, 2);
        Assert.Empty(exceptions);
    }

    // Online every client flies every spell; a network copy of a player is not hit here, its own
    // client registers the hit and tells the others, and the caster's client shows the hit marker.
    [Fact]
    public void OnlineTheVictimsClientRegistersTheHitAndTheCasterSeesIt()
    {
        var wand = Armed();
        // The hit marker is found by tag, and a disabled Image is given to it so its visibility
        // can be checked.
        var marker = GameObject.FindGameObjectWithTag("HitMarker").GetComponent<HitMarker>();
        marker.marker = Make("Cross", typeof(Image)).GetComponent<Image>();
        marker.marker.enabled = false;
        PhotonNetwork.ConnectUsingSettings();
        PhotonNetwork.CreateRoom("match");
        var bob = new Player(2, "bob");
        PhotonStandIn.SeatPlayer(bob);
        EngineHost.RegisterResource("player", EngineHost.MakePrefab(MakePlayer("player", Vector3.zero).gameObject));
        // Bob's copy of the player is spawned as a remote instance at the victim's spot, so it is
        // a network copy on this client.
        var bobs = PhotonStandIn.InstantiateRemote(bob, "player", new Vector3(0, 1, 3), Quaternion.identity).GetComponent<PlayerBase>();
        var spell = Shoot(wand);
        Assert.Contains(PhotonStandIn.SentRpcs, r => r.Method == "FireSpell" && r.Target == RpcTarget.All);
        // Hitting a remote player's copy changes neither its health nor the RPC log, because only
        // the victim's own client reports the hit.
        Hit(spell, bobs);
        Assert.Equal(100f, bobs.Health);
        Assert.DoesNotContain(PhotonStandIn.SentRpcs, r => r.Method == "ProjectileHit");
        // Simulates Bob's client reporting the hit: the arguments are Bob's view, the caster's
        // view and damage 20; the caster only shows the marker, and its own health stays at 100.
        PhotonStandIn.Deliver(bobs.photonView, "ProjectileHit", bobs.photonView.ViewID, player.photonView.ViewID, 20f);
        Assert.True(marker.marker.enabled);
        Assert.Equal(100f, player.Health);
        // The marker hides again within 15 frames.
        Frames(15);
        Assert.False(marker.marker.enabled);
    }

    [Theory]
    [InlineData(StatScalingParam.None, ChargingBehavior.CannotCharge, 0, 10f, 60f)]
    [InlineData(StatScalingParam.Rarity, ChargingBehavior.CannotCharge, 0, 40f, 60f)]        // Super: the curve at 3/4
    [InlineData(StatScalingParam.ManaCharged, ChargingBehavior.FireAtMin, 0, 26f, 60f)]      // the cost (40) / 100
    [InlineData(StatScalingParam.ManaCharged, ChargingBehavior.ChargeAndRelease, 50, 42f, 20f)] // 1 s charges 40 more: 80 / 100
    public void SpellStatsComeFromCurvesRarityAndCharge(StatScalingParam scaling, ChargingBehavior charging, int chargeFrames, float damage, float manaLeft)
    {
        // Damage now runs from 10 to 50, so the scaling parameter matters: None reads 10 at 0, and
        // Rarity reads Super's 0.75, giving 40.
        stats.Graph_BaseDamage = AnimationCurve.Linear(0, 10, 1, 50);
        stats.SP_BaseDamage = scaling;
        stats.ChargingBehavior = charging;
        // Super costs 40, leaving 60 after a plain cast.
        var wand = Armed(Rarity.Super);
        wand.FireWand();
        // ChargeAndRelease keeps all 100 mana while charging and pays only on release; the other
        // modes pay at press time. In this data 50 frames is 1 s, which charges 40 more: 40 + 40 =
        // 80 spent, 20 left, and damage 10 + 40 × 0.8 = 42.
        Frames(chargeFrames);
        Assert.Equal(charging == ChargingBehavior.ChargeAndRelease ? 100f : manaLeft, player.Mana, 2);
        wand.EndFireWand(false);
        Frames(2);
        var spell = Object.FindObjectOfType<SpellBase>();
        Assert.InRange(spell.Damage, damage - 0.5f, damage + 0.5f);
        Assert.InRange(player.Mana, manaLeft - 0.5f, manaLeft + 0.5f);
        // The wand's charge is reset after the shot.
        Assert.Equal(0f, wand.ManaCharged);
    }

    [Theory]
    [InlineData(false, false, true, 100f)]  // the caster is immune to its own spell
    [InlineData(false, true, true, 80f)]    // unless the spell can hit its owner
    [InlineData(true, false, false, 100f)]  // a spell that cannot hit players
    public void SpellsHitPlayersByTheirRules(bool other, bool canHitOwner, bool canHit, float health)
    {
        // The caster's own spell is hit against the caster when other is false.
        stats.CanHitOwner = canHitOwner;
        stats.PlayerBehavior.CanHit = canHit;
        var spell = Shoot(Armed());
        var target = other ? victim : player;
        Hit(spell, target);
        Assert.Equal(health, target.Health);
    }

    [Theory]
    [InlineData(SpellForceDirection.LocalForward, 20, 0, 0)]   // the spell's own axes: it turned to +x
    [InlineData(SpellForceDirection.LocalBackward, -20, 0, 0)]
    [InlineData(SpellForceDirection.GlobalUp, 0, 20, 0)]
    [InlineData(SpellForceDirection.CenterIn, 0, 0, -20)]   // towards the spell
    [InlineData(SpellForceDirection.CenterOut, 0, 0, 20)]
    public void HitPlayersArePushedByTheForceDirection(SpellForceDirection direction, float x, float y, float z)
    {
        stats.Graph_BasePushForce = Flat(2);
        stats.ForceDirection = direction;
        var spell = Shoot(Armed());
        // Turning the spell to face +x after the shot shows that the local directions use the
        // spell's current rotation, not its launch direction.
        spell.transform.rotation = Quaternion.Euler(0, 90, 0);
        Hit(spell, victim);
        // Each direction gives a push of magnitude 20 along the expected axis; CenterIn points
        // toward the spell, which lies on the caster's side of the victim along -z.
        Near(new Vector3(x, y, z), victim.ForceVelocity);
    }

    [Theory]
    [InlineData(SpellCollisionBehavior.Normal)]
    [InlineData(SpellCollisionBehavior.PassesThrough)]
    [InlineData(SpellCollisionBehavior.BouncesOff)]
    [InlineData(SpellCollisionBehavior.HaltsAt)]
    [InlineData(SpellCollisionBehavior.SticksTo)]
    [InlineData(SpellCollisionBehavior.SnapsToCenter)]
    public void SpellsReactToPlayersByTheirCollisionBehavior(SpellCollisionBehavior behavior)
    {
        // DestroyedOnHit is not among these cases, so every spell here stays active after the hit.
        stats.PlayerBehavior.CollisionBehavior = behavior;
        var wand = Armed();
        var spell = Shoot(wand);
        Hit(spell, victim);
        // The extra frame checks that later physics steps keep a halted or stuck spell still.
        Frames(1);   // later physics steps keep a halted or stuck spell still
        var body = spell.GetComponent<Rigidbody>();
        bool stuck = behavior == SpellCollisionBehavior.SticksTo || behavior == SpellCollisionBehavior.SnapsToCenter;
        Assert.Equal(80f, victim.Health);
        Assert.Equal(behavior != SpellCollisionBehavior.DestroyedOnHit, spell.gameObject.activeSelf);
        // A stuck or snapped spell becomes a child of the victim, so it moves with that player;
        // all other behaviors keep it unparented.
        Assert.Equal(stuck ? victim.transform : null, spell.transform.parent);
        if (behavior == SpellCollisionBehavior.Normal || behavior == SpellCollisionBehavior.PassesThrough) Near(new Vector3(0, 0, 10), body.velocity);
        // Bouncing reverses the spell's heading from +z to -z.
        if (behavior == SpellCollisionBehavior.BouncesOff) Near(new Vector3(0, 0, -1), spell.transform.forward);
        if (behavior == SpellCollisionBehavior.HaltsAt || stuck) Near(Vector3.zero, body.velocity);
        if (behavior == SpellCollisionBehavior.SnapsToCenter) Near(victim.transform.position, spell.transform.position);
        if (!stuck) return;
        // Returns the stuck spell to the wand's cache; the next Shoot must launch it again from
        // there.
        wand.CacheSpellInstance(spell.gameObject);
        // A gravity factor of 90 makes the relaunched spell point downward, which shows it flies
        // on its own again and no longer rides on the victim.
        stats.GravityFactor = 90;
        Assert.True(Shoot(wand).transform.forward.y < -0.01f);   // cast again, it flies (and falls) anew
    }

    [Theory]
    [InlineData("stay", 40f)]    // hit on entering, then every half second
    [InlineData("leave", 80f)]   // leaving the spell stops the ticks
    [InlineData("recast", 40f)]  // a spell cast again from the cache ticks afresh
    public void RepeatingSpellsDamageOverTime(string how, float health)
    {
        stats.CanHitRepeatedly = true;
        var wand = Armed();
        var spell = Shoot(wand);
        // The recast case hits once, caches the spell and fires it again, then restores health, so
        // only the second life's ticks count.
        if (how == "recast")
        {
            Hit(spell, victim);
            wand.CacheSpellInstance(spell.gameObject);
            Assert.Same(spell, Shoot(wand));
            victim.Health = 100;
        }
        Hit(spell, victim);
        if (how == "leave") spell.gameObject.SendMessage("OnTriggerExit", victim.GetComponent<Collider>());
        // Over 1.1 s: 20 on entry plus ticks at 0.5 s and 1.0 s gives 100 - 60 = 40; leaving the
        // trigger right away stops it at 80.
        EngineHost.RunSeconds(1.1f);
        Assert.Equal(health, victim.Health);
    }

    [Fact]
    public void TrackingSpellsTurnToTheirTarget()
    {
        stats.TargettingBehavior = SpellTargettingBehavior.TrackTarget;
        stats.Graph_BaseTrackingRate = Flat(1);
        var spell = Shoot(Armed());
        spell.SetTargetViewID(victim.photonView.ViewID);
        spell.transform.rotation = Quaternion.Euler(0, 90, 0);
        Frames(1);
        Near((victim.transform.position - spell.transform.position).normalized, spell.transform.forward);
    }

    [Theory]
    [InlineData(true, true, 1.1f, false)]   // lifetime 1 s: back to the wand
    [InlineData(true, false, 1.1f, true)]   // or it stops where it is
    [InlineData(false, true, 0.6f, false)]  // range 5 at speed 10
    [InlineData(false, false, 0.6f, true)]
    [InlineData(true, true, 0.8f, true)]
    public void SpellsEndByLifetimeOrRange(bool lifetime, bool cache, float seconds, bool flying)
    {
        stats.LimitLifespan = lifetime;
        stats.CacheAtLifetime = stats.CacheAtRange = cache;
        // Exactly one limit is on per case: lifetime 1 s, or range 5 at speed 10, which is reached
        // at 0.5 s.
        stats.LimitRange = !lifetime;
        stats.Graph_Lifetime = Flat(1);
        stats.Graph_Range = Flat(5);
        // The damage multiplier falls from 1 to 0 across the lifetime.
        stats.Graph_DamageOverTime = AnimationCurve.Linear(0, 1, 1, 0);   // weakens along its life
        var spell = Shoot(Armed());
        EngineHost.RunSeconds(seconds);
        Assert.Equal(flying, spell.gameObject.activeSelf);
        // A spell that ends without caching stays active but stops dead; a cached one is inactive
        // and back with the wand.
        if (flying) Assert.Equal(cache ? 10f : 0f, spell.GetComponent<Rigidbody>().velocity.magnitude, 2);   // spent without caching: it stops
        // At 0.8 s the multiplier is near 0.2, so damage is at most 20 × 0.2 = 4, and the
        // assertion accepts anything from 2.5 to 4.
        if (lifetime && seconds < 1) Assert.InRange(spell.Damage, 2.5f, 4f);
    }

    [Theory]
    [InlineData(true, 80f)]
    [InlineData(false, 100f)]   // another player's spell: its caster's client counts the hit and sends it
    public void SpellsDamageTheBlockAWallBelongsTo(bool mine, float health)
    {
        // Build damage needs the tagged handler and build manager objects in the scene.
        Make("Build Handler", typeof(BuildHandler)).tag = "BuildHandler";
        var build = Make("Build Manager", typeof(Build));
        build.tag = "Build Manager";
        var block = Make("Block", typeof(BlockHealth)).GetComponent<BlockHealth>();
        // The wall sits two levels under the block (Wall, then Face, then Block), so a hit on the
        // wall collider has to find the BlockHealth on an ancestor.
        block.gridNode = new GridNode(7, Vector3.zero, true);
        var wall = Make("Wall", typeof(BoxCollider));
        wall.tag = "Building";
        wall.transform.parent = Make("Face").transform;
        wall.transform.parent.parent = block.transform;
        stats.WallBehavior = new HitBehavior { CanHit = true, Damages = true, CollisionBehavior = SpellCollisionBehavior.HaltsAt };
        stats.CanHitRepeatedly = true;
        var spell = Shoot(Armed());
        if (!mine) spell.SetOwnerViewID(victim.photonView.ViewID);
        // The block's health drops by 20 only when the caster's client owns the spell.
        Hit(spell, wall.transform);
        Assert.Equal(health, block.health);
        Near(Vector3.zero, spell.GetComponent<Rigidbody>().velocity);
        if (!mine) return;
        // The halted spell keeps ticking while it rests on the wall: 80, then 60 after 0.5 s.
        EngineHost.RunSeconds(0.55f);
        Assert.Equal(60f, block.health);   // and again every half second
        // With 10 health left, the next 20 damage destroys the block, and Unity's bool conversion
        // then reports the destroyed object as false.
        block.health = 10;
        Hit(spell, wall.transform);
        Frames(1);
        Assert.False(block);
    }

    [Theory]
    [InlineData(SpellPrimaryType.Barrier, true, SpellCollisionBehavior.Normal, true, 30f, true)]
    [InlineData(SpellPrimaryType.Barrier, true, SpellCollisionBehavior.Normal, false, 50f, true)]          // another player's barrier: its own client counts the hit
    [InlineData(SpellPrimaryType.Barrier, true, SpellCollisionBehavior.DestroyedOnHit, true, 50f, false)]  // destroyed before it deals damage
    [InlineData(SpellPrimaryType.Barrier, false, SpellCollisionBehavior.DestroyedOnHit, true, 50f, true)]  // unaffected by barriers
    [InlineData(SpellPrimaryType.Projectile, true, SpellCollisionBehavior.DestroyedOnHit, true, 50f, true)] // only barriers and non-barriers meet
    public void SpellsMeetBarriersByTheirRules(SpellPrimaryType other, bool canHit, SpellCollisionBehavior behavior, bool mine, float barrierMana, bool flying)
    {
        stats.BarrierBehavior = new HitBehavior { CanHit = canHit, Damages = true, CollisionBehavior = behavior };
        stats.CanHitRepeatedly = true;
        var spell = Shoot(Armed());
        // The other spell is spawned 2 units ahead, and its stats are left at their defaults.
        var barrier = Object.Instantiate(SpellPrefab(other), new Vector3(0, 1, 2), Quaternion.identity).GetComponent<SpellBase>();
        barrier.SetSpellData(ScriptableObject.CreateInstance<SpellStats>());
        barrier.SetOwnerViewID((mine ? player : victim).photonView.ViewID);
        // The barrier's ManaCharge acts as its health: each 20 damage hit lowers it.
        barrier.ManaCharge = 50;
        Frames(1);
        // The hit lands only when the other spell is a barrier, the caster's spell can hit
        // barriers and this client owns the barrier; a DestroyedOnHit spell is deactivated before
        // it can deal damage.
        Hit(spell, barrier);
        Assert.Equal(barrierMana, barrier.ManaCharge);
        Assert.Equal(flying, spell.gameObject.activeSelf);
        if (barrierMana == 50) return;
        // 30, then 10 after one half-second tick.
        EngineHost.RunSeconds(0.55f);   // hit again every half second while the spell rests on it
        Assert.Equal(10f, barrier.ManaCharge);
        Hit(spell, barrier);
        Frames(1);
        Assert.False(barrier);   // a spent barrier breaks
        Hit(spell, victim);
        // After the barrier breaks, the victim is hit and ticks twice over 1.05 s, 100 - 60 = 40,
        // which shows the spell's ticks for other targets keep going and nothing throws.
        EngineHost.RunSeconds(1.05f);   // the broken barrier sends no OnTriggerExit; the spell's other ticks go on
        Assert.Empty(exceptions);
        Assert.Equal(40f, victim.Health);
    }

    [Theory]
    [InlineData(0, 0, 0, 0, true, true)]
    [InlineData(0, 1, 0, 0, false, true)]
    [InlineData(0, 0, 9, 0, false, false)]   // type 9 does not exist
    public void SpellTypesCompareAndValidate(int p1, int s1, int p2, int s2, bool equal, bool valid)
    {
        // The integers are cast straight into the enums, so values outside the defined members can
        // be built and checked.
        var a = new SpellType((SpellPrimaryType)p1, (SpellSecondaryType)s1);
        var b = new SpellType((SpellPrimaryType)p2, (SpellSecondaryType)s2);
        Assert.Equal(equal, a == b);
        Assert.Equal(!equal, a != b);
        Assert.Equal(valid, SpellType.IsValidType(p2, s2));
        Assert.Equal(valid, SpellType.IsValidType(b));
        // A Spell converts to false exactly when its type is invalid.
        Assert.Equal(!valid, !new Spell(b, SpellPrefab(b.Primary), "X"));
        Assert.True(SpellType.IsValidType(SpellType.Random()));
    }

    [Fact]
    public void DefaultHitBehaviorsServeAsKeys()
    {
        // A new HitBehavior matches default(HitBehavior) in a hash set, so behaviors left unset
        // still work as keys.
        Assert.Contains(new HitBehavior(), new System.Collections.Generic.HashSet<HitBehavior> { default(HitBehavior) });
    }

    [Fact]
    public void SpellsWithoutStatsTakeThemFromTheCatalog()
    {
        var catalog = ScriptableObject.CreateInstance<SpellCatalog>();
        catalog.SpellList = ScriptableObject.CreateInstance<SpellList>();
        var heavy = new Spell(new SpellType(SpellPrimaryType.Projectile, SpellSecondaryType.Heavy), SpellPrefab(SpellPrimaryType.Projectile), "Heavy", stats);
        // The barrier of the same secondary type comes first in the list, so the lookup below must
        // match on the primary type as well.
        catalog.SpellList.Spells = new[] { new Spell(new SpellType(SpellPrimaryType.Barrier, SpellSecondaryType.Heavy), heavy.SpellPrefab, "Wall"), heavy };
        EngineHost.RegisterResource("SpellCatalog", catalog);
        Assert.Same(heavy, SpellCatalog.GetCatalog().GetSpellOfType(SpellPrimaryType.Projectile, SpellSecondaryType.Heavy));
        Assert.False(SpellCatalog.GetCatalog().ContainsSpellOfType(SpellPrimaryType.Projectile, SpellSecondaryType.Standard));
        var spell = Object.Instantiate(heavy.SpellPrefab).GetComponent<SpellBase>();
        // The instance has no stats; after two frames it resolves them by its prefab's primary
        // type (Projectile) and this secondary type, through the catalog registered as a resource.
        spell.SecondaryType = SpellSecondaryType.Heavy;
        Frames(2);
        // It ends up with the very stats object of the Heavy entry, so damage reads 20 from the
        // flat curve.
        Assert.Same(stats, spell.Stats);
        Assert.Equal(20f, spell.Damage);
    }
}
