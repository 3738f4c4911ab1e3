/*
 * Drives one fired spell object through each physics step. It looks up its stat block in the spell
 * catalog, turns curve-based stats into base values, then moves, steers, ages and rescales the
 * spell while applying hits to players, building walls and barrier spells. Start, or a later
 * FixedUpdate, calls InitializeSpell, and that call must succeed before any flight code runs.
 * FixedUpdate then runs lifetime and range checks, air travel, terrain following, target steering,
 * curve-driven value updates and repeat-damage ticks, in that order. Trigger contacts go to one of
 * three hit handlers; each checks whether the hit applies, may deal damage, and then applies a
 * per-target collision behavior such as bouncing, halting or sticking. Repeat hits share a list
 * and a dictionary of half-second timers that the handlers fill and that HandleDOTs and
 * OnTriggerExit drain.
 */
using BattleRoyale;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using System.Linq;
using TMPro;

namespace BattleRoyale.Spells
{
    /// <summary>
    /// RequireComponent makes Unity add a Rigidbody whenever this script is attached, which is why
    /// the many GetComponent&lt;Rigidbody&gt;() calls below expect one to be present.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class SpellBase : MonoBehaviour
    {
        #region COMPONENT SPECIFIC

        /// <summary>
        /// UpdateColors recolors each of the four mesh slots with the matching SpellColor.
        /// Standard-shader materials get the color as emission, Particles/Additive materials get it
        /// as tint, and any other shader gets it as the main color.
        /// </summary>
        [Header("Mesh Renderers")]
        [Tooltip("Components that will change color to match the first color of the spell")]
        public MeshRenderer[] Color1Meshes = new MeshRenderer[0];
        [Tooltip("Components that will change color to match the second color of the spell")]
        public MeshRenderer[] Color2Meshes = new MeshRenderer[0];
        [Tooltip("Components that will change color to match the third color of the spell")]
        public MeshRenderer[] Color3Meshes = new MeshRenderer[0];
        [Tooltip("Components that will change color to match the fourth color of the spell")]
        public MeshRenderer[] Color4Meshes = new MeshRenderer[0];

        /// <summary>
        /// For these renderers UpdateColors sets the start color of the ParticleSystem on the same
        /// GameObject, so the change shows on particles emitted afterwards.
        /// </summary>
        [Header("Particle Systems")]
        [Tooltip("Components that will change color to match the first color of the spell")]
        public ParticleSystemRenderer[] Color1Particles = new ParticleSystemRenderer[0];
        [Tooltip("Components that will change color to match the second color of the spell")]
        public ParticleSystemRenderer[] Color2Particles = new ParticleSystemRenderer[0];
        [Tooltip("Components that will change color to match the third color of the spell")]
        public ParticleSystemRenderer[] Color3Particles = new ParticleSystemRenderer[0];
        [Tooltip("Components that will change color to match the fourth color of the spell")]
        public ParticleSystemRenderer[] Color4Particles = new ParticleSystemRenderer[0];

        /// <summary>
        /// HandleDynamicValues also sizes the trails in all four slots from the current Size, and
        /// ResetInstance clears them. UpdateColors gives each trail its slot color at the start and
        /// a fully transparent end in the same hue.
        /// </summary>
        [Header("Trail Renderers")]
        [Tooltip("Components that will change color to match the first color of the spell")]
        public TrailRenderer[] Color1Trails = new TrailRenderer[0];
        [Tooltip("Components that will change color to match the second color of the spell")]
        public TrailRenderer[] Color2Trails = new TrailRenderer[0];
        [Tooltip("Components that will change color to match the third color of the spell")]
        public TrailRenderer[] Color3Trails = new TrailRenderer[0];
        [Tooltip("Components that will change color to match the fourth color of the spell")]
        public TrailRenderer[] Color4Trails = new TrailRenderer[0];

        #endregion

        #region PRIVATE MEMBERS

        /// <summary>
        /// When false, HandleFlightTravel, HandleTerrainTravel and the closing velocity write in
        /// HandleDynamicValues all do nothing. Halting, sticking, snapping and an uncached lifetime
        /// or range end clear it, and only ResetInstance sets it back to true.
        /// </summary>
        [SerializeField] private bool m_canMove = true;

        /// <summary>
        /// Objects currently on a repeat-damage timer. HandleDOTs loops over this list rather than
        /// over the dictionary while it rewrites the timer values, and the hit handlers add each
        /// object to both collections together.
        /// </summary>
        private List<GameObject> m_timedObjects = new List<GameObject>();
        /// <summary>
        /// Seconds left until each timed object is hit again. Entries start at 0.5, and HandleDOTs
        /// re-applies the hit and adds 0.5 whenever one reaches zero.
        /// </summary>
        private Dictionary<GameObject, float> m_damageTimers = new Dictionary<GameObject, float>();

        #endregion

        #region UNITY FUNCTIONS
        // Start is called before the first frame update
        void Start()
        {
            // Runs the full setup once the object is live; if Stats cannot be found yet,
            // FixedUpdate keeps retrying.
            InitializeSpell();
        }

        // Update is called once per frame
        void Update()
        {
            // Off by default because UpdateColors touches every colored renderer on every frame;
            // otherwise colors are applied only at initialization and when SetBaseColors runs.
            if (realtimeColors)
            {
                UpdateColors();
            }
        }

        /// <summary>
        /// HandleFlightTracking runs first, so an expired, uncached spell has m_canMove cleared
        /// before the travel handlers check it. HandleDynamicValues runs after the movement
        /// handlers, so its recomputed Speed is what the next step's travel uses, and its velocity
        /// write has the final say for this step.
        /// </summary>
        void FixedUpdate()
        {
            // Initialization fails when no stat block is found. Until it succeeds none of the
            // handlers below run, since they depend on Stats and the base values.
            if (!m_initialized)
            {
                InitializeSpell();

                if (!m_initialized) { return; }
            }

            HandleFlightTracking();

            // HandleFlightTravel and HandleTerrainTravel both write velocity. For a
            // terrain-travelling spell the terrain result wins because it runs second, and
            // HandleTargetTracking returns early for such spells.
            HandleFlightTravel();

            HandleTerrainTravel();

            HandleTargetTracking();

            // Recomputes Damage, PushForce, Size, Speed and TrackingRate from the base values for
            // the current point in the flight, then rewrites velocity along the nose if the spell
            // can move.
            HandleDynamicValues();

            // Runs last so repeat hits use the Damage and PushForce just recomputed for this step.
            HandleDOTs();
        }

        /// <summary>
        /// Players are checked first, then the Building tag, then other spells. A building collider
        /// returns right after the wall hit, so it is never also treated as a spell.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponent<PlayerBase>())
            {
                // The second argument is the offset from the nearest point on the player's
                // collider to the spell's center; it serves as the surface normal when a spell
                // bounces off players.
                HandlePlayerHit(other.GetComponent<PlayerBase>(), transform.position - other.ClosestPoint(transform.position));
            }
            else 
            {
                if(other.transform.tag == "Building")
                {
                    HandleWallHit(other.gameObject);
                    return;
                }

                if (other.GetComponent<SpellBase>()) 
                {
                    HandleSpellHit(other.GetComponent<SpellBase>());
                }
            }
        }

        /// <summary>
        /// Leaving a trigger ends any repeat-damage ticks on that object; objects without a timer
        /// are ignored.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            if (m_damageTimers.ContainsKey(other.gameObject))
            {
                m_timedObjects.Remove(other.gameObject);
                m_damageTimers.Remove(other.gameObject);
            }
        }

        /// <summary>
        /// Handles the spell hitting a player.
        /// </summary>
        /// <param name="_pb">The player base of the collider that was hit.</param>
        private void HandlePlayerHit(PlayerBase _pb, Vector3 _hitNormal = new Vector3())
        {

            if (enableDebugMessages)
            {
                // The logged ID is the text after the first '_' in the GameObject's name, so every
                // debug message in this class needs a name containing an underscore to format.
                Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] registered a player hit!");
            }

            // If the PlayerBase script is null, log a warning.
            if (!_pb)
            {
                if (enableDebugMessages)
                {
                    Debug.LogWarning($"Spell [ID: {gameObject.name.Split('_')[1]}] player hit failed because it was passed an object with no Player Base!");
                }

                return;
            }

            // If the player hit is a network instance, exit the function.
            if (_pb.IsNetworkPlayer())
            {
                if (enableDebugMessages)
                {
                    Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] player hit failed because it was passed a network instance of a player!");
                }

                return;
            }

            // If the player hit is the caster and the spell cannot hit its caster, exit the function.
            if (_pb.photonView.ViewID == OwnerViewID && !Stats.CanHitOwner)
            {
                if (enableDebugMessages)
                {
                    Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] player hit failed the player was the caster of the spell and the spell cannot hit its caster!");
                }

                return;
            }

            #region STAT EFFECTS ON PLAYER
            // Players the spell cannot hit get no damage, no push and no collision behavior; this
            // return skips all three.
            if (!Stats.PlayerBehavior.CanHit)
            {
                if (enableDebugMessages)
                {
                    Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] player hit failed because it was passed an object with no Player Base!");
                }

                return;
            }

            if (Stats.PlayerBehavior.Damages)
            {
                // Bonus damage is a curve value read through GetCurvedStat and added on top of the
                // current Damage; with DealsBonusDamage off it is zero.
                float _bonusDamage = Stats.PlayerBehavior.DealsBonusDamage ? GetCurvedStat(Stats.PlayerBehavior.Graph_BonusDamage, Stats.PlayerBehavior.SP_BonusDamage) : 0f;

                if (enableDebugMessages)
                {
                    Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] dealing {Damage + _bonusDamage} damage to player [ID: {_pb.photonView.ViewID}]");
                }

                // Photon's OthersBuffered sends the call to every other client and keeps it for
                // clients that join later, but skips this one, so the next line applies the same
                // hit directly.
                _pb.photonView.RPC("ProjectileHit", RpcTarget.OthersBuffered, _pb.photonView.ViewID, OwnerViewID, Damage + _bonusDamage);
                _pb.ProjectileHit(_pb.photonView.ViewID, OwnerViewID, Damage + _bonusDamage);

                // Only damaging hits start a repeat timer, and only one per object; the 0.5 means
                // the next tick comes half a second later.
                if (Stats.CanHitRepeatedly && !m_damageTimers.ContainsKey(_pb.gameObject))
                {
                    m_timedObjects.Add(_pb.gameObject);
                    m_damageTimers.Add(_pb.gameObject, 0.5f);
                }
            }

            // Push is applied whether or not the spell damages. Its direction comes from
            // Stats.ForceDirection, and a value the switch does not list leaves the direction at
            // zero, so no push results.
            if (PushForce != 0f)
            {
                Vector3 _pushDir = Vector3.zero;

                switch(Stats.ForceDirection)
                {
                    case SpellForceDirection.LocalForward:
                        _pushDir = transform.forward;
                        break;
                    case SpellForceDirection.LocalBackward:
                        _pushDir = -transform.forward;
                        break;
                    case SpellForceDirection.GlobalUp:
                        _pushDir = Vector3.up;
                        break;
                    case SpellForceDirection.CenterIn:
                        // CenterIn aims from the player toward the spell's center and CenterOut
                        // the opposite way; both are normalized so only PushForce sets the
                        // strength.
                        _pushDir = -(_pb.transform.position - transform.position).normalized;
                        break;
                    case SpellForceDirection.CenterOut:
                        _pushDir = (_pb.transform.position - transform.position).normalized;
                        break;
                }

                // The 10 scales the push into a velocity. Example: PushForce 2 with LocalForward
                // gives a ForceVelocity of 20 units along the spell's forward axis.
                _pb.ForceVelocity = _pushDir * PushForce * 10f;

                if (enableDebugMessages)
                {
                    Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] applying force of {PushForce} to player [ID: {_pb.photonView.ViewID}]");
                }
            }
            #endregion

            #region COLLISION BEHAVIOR ON PLAYERS

            // Collision behavior still runs after a damaging hit, so a DestroyedOnHit spell deals
            // its damage before being handed to the wand.
            switch (Stats.PlayerBehavior.CollisionBehavior)
            {
                // Normal and PassesThrough leave the spell's motion unchanged; they differ only in
                // the debug message.
                case SpellCollisionBehavior.Normal: break;
                case SpellCollisionBehavior.PassesThrough: 
                    if(enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] passes through players.");
                    }
                    break;

                case SpellCollisionBehavior.DestroyedOnHit: 
                    if(enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] is destroyed upon hitting a player.");
                    }

                    SourceWand.CacheSpellInstance(this.gameObject);
                    break;

                case SpellCollisionBehavior.BouncesOff: 
                    if(enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] bounces off of players.");

                    }

                    // The velocity is mirrored about the contact offset from OnTriggerEnter, and
                    // the spell is then turned to face its new direction. Without the turn,
                    // HandleFlightTravel, which moves along transform.forward, would undo the
                    // bounce.
                    GetComponent<Rigidbody>().velocity = Vector3.Reflect(GetComponent<Rigidbody>().velocity, _hitNormal);

                    transform.LookAt(transform.position + GetComponent<Rigidbody>().velocity.normalized, Vector3.up);

                    break;

                case SpellCollisionBehavior.HaltsAt:
                    if (enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] stops moving on contact with players.");
                    }

                    // Halting zeroes velocity and clears m_canMove, which keeps the travel
                    // handlers and HandleDynamicValues from giving the spell speed again.
                    GetComponent<Rigidbody>().velocity = Vector3.zero;
                    m_canMove = false;
                    break;

                case SpellCollisionBehavior.SticksTo:
                    if(enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] sticks to players.");
                    }

                    // The parent check keeps a spell that is already stuck to a player from moving
                    // to another player it touches; the first player hit keeps it.
                    if (!transform.parent || !transform.parent.GetComponent<PlayerBase>())
                    {
                        GetComponent<Rigidbody>().velocity = Vector3.zero;
                        GetComponent<Rigidbody>().useGravity = false;

                        // Speed is zeroed too, but HandleDynamicValues recomputes it from the
                        // curves on the next step; m_canMove is what keeps the spell still.
                        Speed = 0f;
                        m_canMove = false;

                        // Once parented, the spell follows the player's transform.
                        transform.parent = _pb.transform;
                    }

                    break;

                case SpellCollisionBehavior.SnapsToCenter:
                    if (enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] snaps to the center of players.");
                    }

                    if (!transform.parent || !transform.parent.GetComponent<PlayerBase>())
                    {
                        GetComponent<Rigidbody>().velocity = Vector3.zero;
                        GetComponent<Rigidbody>().useGravity = false;

                        Speed = 0f;
                        m_canMove = false;

                        transform.parent = _pb.transform;
                        // Snapping also places the spell at the player's transform position.
                        transform.position = _pb.transform.position;
                    }
                    break;

                default:
                    break;
            }

            #endregion
        }

        /// <summary>
        /// Handles the spell hitting building walls.
        /// </summary>
        private void HandleWallHit(GameObject _wall)
        {
            if (enableDebugMessages)
            {
                Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] registered a wall hit!");
            }

            // A spell that cannot hit walls returns before any damage or collision behavior, so
            // nothing about it changes.
            if (!Stats.WallBehavior.CanHit)
            {
                if (enableDebugMessages)
                {
                    Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] does not hit walls.");
                }

                return;
            }

            // Wall damage is applied only on the client that owns the spell; its batched RPC
            // brings the hit to the others, so each hit reduces the wall once.
            if (Stats.WallBehavior.Damages && PlayerBase.GetLocalPlayer().photonView.ViewID == OwnerViewID)
            {
                // The Build component is found by tag on each hit. Without a Build Manager in the
                // scene no wall damage is dealt, but the collision behavior below still runs.
                GameObject _buildManager = GameObject.FindGameObjectWithTag("Build Manager");

                if (_buildManager)
                {
                    Build _build = _buildManager.GetComponent<Build>();
                    // The health component sits two levels up from the hit collider, on the wall
                    // object's grandparent.
                    BlockHealth _health = _wall.transform.parent.parent.GetComponent<BlockHealth>();

                    float _bonusDamage = Stats.WallBehavior.DealsBonusDamage ? GetCurvedStat(Stats.WallBehavior.Graph_BonusDamage, Stats.WallBehavior.SP_BonusDamage) : 0f;

                    if (enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] is dealing {Damage + _bonusDamage} to this wall!");
                    }

                    // The same amount goes to Build.AddHealthUpdate, keyed by the block's grid
                    // node index, and to the local BlockHealth.SetHealth.
                    _build.AddHealthUpdate(_health.gridNode.index, Damage + _bonusDamage);
                    _health.SetHealth(Damage + _bonusDamage);

                    // Only the owning client starts wall timers, because they are added inside the
                    // owner check.
                    if (Stats.CanHitRepeatedly && !m_damageTimers.ContainsKey(_wall))
                    {
                        m_timedObjects.Add(_wall);
                        m_damageTimers.Add(_wall, 0.5f);
                    }
                }
            }

            switch (Stats.WallBehavior.CollisionBehavior)
            {
                case SpellCollisionBehavior.Normal: break;
                case SpellCollisionBehavior.PassesThrough:
                    if (enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] passes through walls.");
                    }

                    break;

                case SpellCollisionBehavior.DestroyedOnHit:
                    if (enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] is cached on contact.");
                    }

                    SourceWand.CacheSpellInstance(gameObject);

                    break;

                case SpellCollisionBehavior.BouncesOff:
                    if (enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] bounces off of walls.");
                    }

                    // The mirror axis is the wall's forward axis, signed by which side the spell
                    // is on. An angle over 90 degrees between the wall-to-spell offset and the
                    // spell's heading means the spell is heading toward the wall's center, and
                    // wall.forward is used; otherwise -wall.forward. Example: a spell in front of
                    // a wall and flying straight at it gives an angle near 180.
                    GetComponent<Rigidbody>().velocity = Vector3.Reflect(GetComponent<Rigidbody>().velocity, 
                        Vector3.Angle(transform.position - _wall.transform.position, transform.forward) > 90f ? _wall.transform.forward : -_wall.transform.forward);

                    transform.LookAt(transform.position + GetComponent<Rigidbody>().velocity.normalized, Vector3.up);

                    break;

                case SpellCollisionBehavior.HaltsAt:
                    if (enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] stops moving on contact with walls.");
                    }

                    GetComponent<Rigidbody>().velocity = Vector3.zero;
                    m_canMove = false;
                    break;

                case SpellCollisionBehavior.SticksTo:
                    if (enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] sticks to walls.");
                    }

                    // A spell already parented to a Building-tagged object stays on it; otherwise
                    // it stops and parents to the wall object that was hit.
                    if (!transform.parent || transform.parent.tag != "Building")
                    {
                        GetComponent<Rigidbody>().velocity = Vector3.zero;
                        GetComponent<Rigidbody>().useGravity = false;

                        Speed = 0f;
                        m_canMove = false;

                        transform.parent = _wall.transform;
                    }

                    break;

                case SpellCollisionBehavior.SnapsToCenter:
                    if (enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] snaps to the center of walls.");
                    }

                    if (!transform.parent || transform.parent.tag != "Building")
                    {
                        GetComponent<Rigidbody>().velocity = Vector3.zero;
                        GetComponent<Rigidbody>().useGravity = false;

                        Speed = 0f;
                        m_canMove = false;

                        transform.parent = _wall.transform;
                        // Snapping also places the spell at the wall object's position.
                        transform.position = _wall.transform.position;
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Handles the spell hitting another spell.
        /// </summary>
        /// <param name="_bs">The base spell script of the spell that was hit.</param>
        private void HandleSpellHit(SpellBase _bs)
        {
            if (enableDebugMessages)
            {
                Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] registered a spell hit!");
            }

            if (!_bs)
            {
                if (enableDebugMessages)
                {
                    Debug.Log("Spell hit failed due to being passed a null base spell reference");
                }

                return;
            }

            // Spells of the same primary type never interact with each other.
            if (PrimaryType == _bs.PrimaryType)
            {
                if (enableDebugMessages)
                {
                    Debug.Log("Spell hit failed due to being the same primary type. Only barriers and non-barriers can interact.");
                }

                return;
            }

            // The barrier's own OnTriggerEnter sees a non-barrier here and returns, so each
            // contact between a spell and a barrier is handled once, from the non-barrier's side.
            if (_bs.PrimaryType != SpellPrimaryType.Barrier)
            {
                if (enableDebugMessages)
                {
                    Debug.Log("Spell hit failed because the spell hit was not a barrier.");
                }

                return;
            }

            if (!Stats.BarrierBehavior.CanHit)
            {
                if (enableDebugMessages)
                {
                    Debug.Log($"Spell hit failed due to this spell being unaffected by barriers");
                }

                return;
            }

            // DestroyedOnHit is handled before the damage step, so such a spell goes back to the
            // wand without damaging the barrier.
            if(Stats.BarrierBehavior.CollisionBehavior == SpellCollisionBehavior.DestroyedOnHit)
            {
                if(enableDebugMessages)
                {
                    Debug.Log("Spell hit results in this spell being destroyed.");
                }

                SourceWand.CacheSpellInstance(this.gameObject);

                return;
            }

            // Damage is dealt only on the client whose local player owns the barrier, not on the
            // client that cast this spell.
            if (Stats.BarrierBehavior.Damages && PlayerBase.GetLocalPlayer().photonView.ViewID == _bs.OwnerViewID)
            {
                if (enableDebugMessages)
                {
                    Debug.Log("Spell hit results in damage dealt to the barrier.");
                }

                float _bonusDamage = Stats.BarrierBehavior.DealsBonusDamage ? GetCurvedStat(Stats.BarrierBehavior.Graph_BonusDamage, Stats.BarrierBehavior.SP_BonusDamage) : 0f;

                // The barrier loses mana through DamageSpell. Example: a barrier holding 40 mana
                // hit for 15 keeps 25 and stays in play.
                _bs.DamageSpell(Damage + _bonusDamage);

                if(Stats.CanHitRepeatedly && !m_damageTimers.ContainsKey(_bs.gameObject))
                {
                    m_timedObjects.Add(_bs.gameObject);
                    m_damageTimers.Add(_bs.gameObject, 0.5f);
                }
            }

            switch (Stats.BarrierBehavior.CollisionBehavior)
            {
                case SpellCollisionBehavior.Normal: break;
                case SpellCollisionBehavior.PassesThrough: 
                    if(enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] passes through barriers.");
                    }

                    break;

                case SpellCollisionBehavior.BouncesOff:

                    // Bounces mirror the velocity about the barrier's forward axis and turn the
                    // spell to face the new heading, so forward-based travel keeps it.
                    GetComponent<Rigidbody>().velocity = Vector3.Reflect(GetComponent<Rigidbody>().velocity, _bs.transform.forward);
                    transform.LookAt(transform.position + GetComponent<Rigidbody>().velocity.normalized, Vector3.up);

                    if (enableDebugMessages)
                    {
                        Debug.LogError($"Spell [ID: {gameObject.name.Split('_')[1]}] bounces off of barriers.");
                    }

                    break;

                case SpellCollisionBehavior.HaltsAt: 
                    if(enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] stops moving after hitting a barrier.");
                    }

                    GetComponent<Rigidbody>().velocity = Vector3.zero;
                    m_canMove = false;
                    break;

                case SpellCollisionBehavior.SticksTo:
                    if(enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] sticks to barriers.");
                    }

                    // The check keeps a spell already parented to a spell from moving onto another
                    // barrier.
                    if (!transform.parent || !transform.parent.GetComponent<SpellBase>())
                    {
                        GetComponent<Rigidbody>().velocity = Vector3.zero;
                        GetComponent<Rigidbody>().useGravity = false;

                        Speed = 0f;
                        m_canMove = false;

                        transform.parent = _bs.transform;
                    }

                    break;

                case SpellCollisionBehavior.SnapsToCenter:
                    if (enableDebugMessages)
                    {
                        Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] snaps to the center of barriers.");
                    }

                    if (!transform.parent || !transform.parent.GetComponent<SpellBase>())
                    {
                        GetComponent<Rigidbody>().velocity = Vector3.zero;
                        GetComponent<Rigidbody>().useGravity = false;

                        Speed = 0f;
                        m_canMove = false;

                        transform.parent = _bs.transform;
                        transform.position = _bs.transform.position;
                    }
                    break;

                default:
                    break;

            }
        }

        #endregion

        #region FLIGHT HANDLING

        /// <summary>
        /// Checks if the spell's lifetime or range have exceeded their limit
        /// </summary>
        private void HandleFlightTracking()
        {
            // If the spell has a lifetime limit.
            if(Stats.LimitLifespan)
            {
                // FlightTime counts physics steps, so it grows by the fixed timestep however the
                // frame rate varies.
                FlightTime += Time.fixedDeltaTime;

                // If the elapsed time has gone beyond the lifetime
                if(FlightTime > m_lifetime)
                {
                    // Caching resets FlightTime first so a reused instance starts a fresh
                    // lifetime; the return skips the range check for this step.
                    if (Stats.CacheAtLifetime)
                    {
                        if (SourceWand)
                        {
                            if (enableDebugMessages)
                            {
                                Debug.Log($"Caching Spell Instance because its lifetime has expired at {FlightTime} out of {m_lifetime} seconds.");
                            }

                            FlightTime = 0f;

                            SourceWand.CacheSpellInstance(this.gameObject);
                        }
                        else
                        {
                            // Without a source wand there is no cache to return to, so
                            // DestroySpell is called instead.
                            DestroySpell();
                        }

                        return;
                    }
                    else
                    {
                        // When the lifetime ends without caching, the spell stops where it is.
                        GetComponent<Rigidbody>().velocity = Vector3.zero;
                        // FlightTime keeps growing past m_lifetime, so this stop repeats every
                        // step, while HandleDynamicValues clamps its progress value at 1.
                        m_canMove = false;
                    }
                }
            }

            // If the spell has a range limit.
            if(Stats.LimitRange)
            {
                // Distance is added up from the Rigidbody's speed each step. Example: 20 units/s
                // with a 0.02 s step adds 0.4 per step, so a 30-unit range is passed after about
                // 75 steps, roughly 1.5 s.
                DistanceTravelled += Time.fixedDeltaTime * GetComponent<Rigidbody>().velocity.magnitude;

                // If the distance travelled has gone beyond the range
                if(DistanceTravelled > m_range)
                {
                    if (Stats.CacheAtRange)
                    {
                        if (enableDebugMessages)
                        {
                            Debug.Log($"Caching Spell Instance due to range constraints");
                        }

                        // Reset before the hand-off so a reused instance starts with its full
                        // range.
                        DistanceTravelled = 0f;

                        if (SourceWand)
                        {
                            SourceWand.CacheSpellInstance(this.gameObject);
                        }
                        else
                        {
                            DestroySpell();
                        }
                    }
                    else
                    {
                        // An uncached range end stops the spell where it is, as an uncached
                        // lifetime end does.
                        GetComponent<Rigidbody>().velocity = Vector3.zero;
                        m_canMove = false;
                    }
                }
            }
        }

        /// <summary>
        /// Handles the spell traveling through the air.
        /// </summary>
        private void HandleFlightTravel()
        {
            // A grounded spell is moved by HandleTerrainTravel instead, and a stopped spell is not
            // moved at all.
            if (m_onGround || !m_canMove) 
            {
                if (enableDebugMessages)
                {
                    Debug.Log($"Spell [ID: {gameObject.name.Split('_')[1]}] is either on the ground or unable to move!");
                }

                return;
            }

            // Rotate the spell towards gravity
            if(Stats.GravityFactor > 0f && Vector3.Angle(transform.forward, Vector3.down) > 15f)
            {
                // Each step the nose pitches about the spell's right axis by GravityFactor ×
                // fixedDeltaTime degrees until it is within 15 degrees of straight down. Example:
                // GravityFactor 90 with a 0.02 s step turns 1.8 degrees per step.
                transform.rotation *= Quaternion.AngleAxis(Stats.GravityFactor * Time.fixedDeltaTime, transform.right);
            }

            // Velocity always follows the nose at the current Speed, so turning the transform is
            // how this code changes direction.
            GetComponent<Rigidbody>().velocity = transform.forward * Speed;

            // Looking along the velocity keeps the nose lined up with the motion, and world up as
            // the up hint keeps the spell from rolling.
            transform.LookAt(transform.position + GetComponent<Rigidbody>().velocity, Vector3.up);
        }

        private void HandleTerrainTravel()
        {
            // Only spells set to travel over terrain and not destroyed by it follow the ground;
            // stopped spells are skipped.
            if(Stats.DestroyedByTerrain || !Stats.TravelOverTerrain || !m_canMove)
            {
                return;
            }

            // The forward probe reaches as far as the spell moves this step, so ground rising
            // ahead is caught before the spell passes into it.
            float _travelDistance = GetComponent<Rigidbody>().velocity.magnitude * Time.fixedDeltaTime;
            RaycastHit _info;
            Vector3 _origin;
            Vector3 _direction;
            bool _hitTerrain = false;
            // Only the Default and Environment layers count as ground.
            LayerMask _layerMask = LayerMask.GetMask("Default", "Environment");

            // The first probe starts 0.1 above the center along local up, so a spell lying on the
            // ground does not start inside it.
            _origin = transform.position + transform.up * 0.1f;
            _direction = transform.forward;

            Debug.DrawLine(_origin, _origin + _direction * _travelDistance, Color.red);

            _hitTerrain = Physics.Raycast(_origin, _direction, out _info, _travelDistance, _layerMask);

            _direction = -transform.up;

            if (!_hitTerrain)
            {
                // If nothing is ahead, a 0.7-unit probe along local down from the same origin
                // looks for ground below.
                _hitTerrain = Physics.Raycast(_origin, _direction, out _info, 0.7f, _layerMask);
            }

            // The last probe starts slightly ahead of and below the center and looks 0.2
            // backwards.
            _origin = transform.position + transform.forward * 0.1f + -transform.up * 0.1f;
            _direction = -transform.forward;

            Debug.DrawLine(_origin, _origin + _direction * 0.2f, Color.green);

            if(!_hitTerrain)
            {
                _hitTerrain = Physics.Raycast(_origin, _direction, out _info, 0.2f, _layerMask);
            }

            // Probes are tried in order and stop at the first hit, so _info holds the surface
            // found by the first probe that hit.
            if(_hitTerrain)
            {
                if (!m_onGround)
                {
                    if(enableDebugMessages)
                    {
                        Debug.Log($"Spell has found ground on {_info.transform.name}");
                    }

                    m_onGround = true;
                    // Landing clears the fall speed built up in the air.
                    m_vertVel = 0f;
                }

                // Crossing the spell's right axis with the surface normal gives a heading along
                // the surface, and LookAt with the normal as up lays the spell flat on it.
                Vector3 _cross = Vector3.Cross(transform.right, _info.normal);

                transform.LookAt(transform.position + _cross, _info.normal);

                GetComponent<Rigidbody>().velocity = transform.forward * Speed;

                // The spell is then placed on the hit point, so it rides on the surface rather
                // than staying at its former height.
                transform.position = _info.point;

            }
            else
            {
                if (m_onGround)
                {
                    m_onGround = false;
                }

                // Off the ground, fall speed grows by GravityFactor per second of physics time.
                m_vertVel += Stats.GravityFactor * Time.fixedDeltaTime;

                // The new heading blends forward motion and fall in proportion to Speed and
                // m_vertVel, and normalizing keeps the magnitude at Speed. Example: Speed 10 and
                // m_vertVel 10 give a heading 45 degrees below a level forward.
                GetComponent<Rigidbody>().velocity =  ((transform.forward * Speed + Vector3.down * m_vertVel)/2).normalized * Speed;

                transform.LookAt(transform.position + GetComponent<Rigidbody>().velocity.normalized, Vector3.up);
            }
        }
        
        /// <summary>
        /// Handles behavior for spells that track their targets.
        /// </summary>
        private void HandleTargetTracking()
        {
            // Terrain-following spells are steered only by the ground, never toward a target.
            if(Stats.TravelOverTerrain)
            {
                return;
            }

            // With no target, or with targeting off, the heading is left alone.
            if(Stats.TargettingBehavior == SpellTargettingBehavior.None || !Target)
            {
                return;
            }

            Vector3 _dir = (Target.transform.position - transform.position).normalized;

            // When the heading already points exactly at the target, no turn is needed.
            if(transform.forward == _dir)
            {
                return;
            }

            // The rotation that would point the nose straight at the target, applied on top of the
            // current rotation.
            Quaternion _rot = Quaternion.FromToRotation(transform.forward, _dir) * transform.rotation;

            // Each step closes a fraction of the remaining angle, read from
            // Stats.Graph_BaseTrackingRate through GetCurvedStat; Slerp clamps that fraction to
            // 0..1. Example: 0.1 closes 10% of the gap per step, so a 90-degree gap becomes 81
            // degrees.
            transform.rotation = Quaternion.Slerp(transform.rotation, _rot, GetCurvedStat(Stats.Graph_BaseTrackingRate, Stats.SP_TrackingRate));

            // The speed is kept and only its direction turns to the new nose.
            GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity.magnitude * transform.forward;

        }

        #endregion

        #region DYNAMIC VALUES

        // Handle changing values within the spell over time or space travelled.
        private void HandleDynamicValues()
        {
            // The percentile is the spell's progress through its flight, 0 at launch and 1 at its
            // limit. With no limit it stays 0, so every value stays at its curve's start.
            float _percentile = 0f;

            if (Stats.LimitLifespan || Stats.LimitRange)
            {
                if (Stats.LimitLifespan && Stats.LimitRange)
                {
                    float _lifetimePercent = Mathf.Clamp01(FlightTime / m_lifetime);
                    float _rangePercent = Mathf.Clamp01(DistanceTravelled / m_range);

                    // With both limits, the measure that is further along wins. Example: 1 s of a
                    // 4 s lifetime is 0.25 and 15 units of a 20-unit range is 0.75, so 0.75 is
                    // used.
                    _percentile = _lifetimePercent >= _rangePercent ? _lifetimePercent : _rangePercent;
                }
                else if(Stats.LimitLifespan)
                {
                    _percentile = Mathf.Clamp01(FlightTime / m_lifetime);
                }
                else
                {
                    _percentile = Mathf.Clamp01(DistanceTravelled / m_range);
                }
            }

            // Each current value is its base times its over-time curve at that progress. Example:
            // base damage 20 and a damage curve reading 0.5 at 0.75 give Damage 10.
            Damage = m_baseDamage * Stats.Graph_DamageOverTime.Evaluate(_percentile);
            PushForce = m_basePushForce * Stats.Graph_PushForceOverTime.Evaluate(_percentile);
            Size = m_baseSize * Stats.Graph_SizeOverTime.Evaluate(_percentile);
            Speed = m_baseSpeed * Stats.Graph_SpeedOverTime.Evaluate(_percentile);
            TrackingRate = m_baseTrackingRate * Stats.Graph_TrackingRateOverTime.Evaluate(_percentile);

            // The parent is detached while scaling so Size becomes the spell's world scale rather
            // than being multiplied by the scale of a player or wall it is stuck to. Reattaching
            // through the parent property keeps the world transform.
            Transform _parent = transform.parent;
            transform.parent = null;

            transform.localScale = Vector3.one * Size;

            transform.parent = _parent;

            // Empty slots are skipped before the trail widths are set.
            List<TrailRenderer> _finalTrails = new List<TrailRenderer>();

            foreach(TrailRenderer _tr in Color1Trails)
            {
                if(_tr)
                {
                    _finalTrails.Add(_tr);
                }
            }

            foreach (TrailRenderer _tr in Color2Trails)
            {
                if (_tr)
                {
                    _finalTrails.Add(_tr);
                }
            }

            foreach (TrailRenderer _tr in Color3Trails)
            {
                if (_tr)
                {
                    _finalTrails.Add(_tr);
                }
            }

            foreach (TrailRenderer _tr in Color4Trails)
            {
                if (_tr)
                {
                    _finalTrails.Add(_tr);
                }
            }

            foreach (TrailRenderer _tr in _finalTrails)
            {
                // Trail width follows half the spell's size. Example: Size 2 gives a width
                // multiplier of 1.
                _tr.widthMultiplier = Size / 2f;
            }
            
            // This runs last in FixedUpdate, so a moving spell's velocity ends up along the nose
            // at the curved speed; a halted or stuck spell stays still.
            if (m_canMove)
            {
                GetComponent<Rigidbody>().velocity = transform.forward * Speed;
            }
        } 
        #endregion

        #region DAMAGE OVER TIME HANDLING

        /// <summary>
        /// Handles damage over time timers for employed spells.
        /// </summary>
        private void HandleDOTs()
        {
            // InitializeSpell and ResetInstance replace the dictionary; this guard only covers a
            // missing one.
            if(m_damageTimers == null)
            {
                m_damageTimers = new Dictionary<GameObject, float>();
            }

            if(m_damageTimers.Count < 1) { return; }

            // A destroyed object (a broken wall or barrier) sends no OnTriggerExit, so it is dropped here.
            m_timedObjects.RemoveAll(_go => _go == null);

            foreach(GameObject _go in m_timedObjects)
            {
                // Timers count down by the physics step.
                m_damageTimers[_go] -= Time.fixedDeltaTime;

                if(m_damageTimers[_go] <= 0)
                {
                    if(_go.GetComponent<PlayerBase>())
                    {
                        // Timed re-hits call the same handlers as a trigger contact, so every
                        // check, the damage, the push and the collision behavior apply again.
                        HandlePlayerHit(_go.GetComponent<PlayerBase>());
                    }
                    else if(_go.GetComponent<SpellBase>())
                    {
                        HandleSpellHit(_go.GetComponent<SpellBase>());
                    }
                    else if (_go.transform.parent.parent.gameObject.GetComponent<BlockHealth>())
                    {
                        HandleWallHit(_go);
                    }

                    // Adding 0.5 instead of resetting to it carries any overshoot. Example: a
                    // timer at -0.01 becomes 0.49, keeping the ticks half a second apart.
                    m_damageTimers[_go] += 0.5f;
                }
            }
        } 

        #endregion

        #region MISC. FUNCTIONS

        /// <summary>
        /// Gets the evaluation of the curve at 0 by default or at the Rarity or Mana Cost parameter. By default, they are evenly spaced along the curve.
        /// </summary>
        /// <param name="_statCurve">The curve to evaluate.</param>
        /// <param name="_param">An enumeration specifying the parameter to use.</param>
        /// <returns>The evaluation of the curve at 0 by default or the enum value specified.</returns>
        private float GetCurvedStat(AnimationCurve _statCurve, StatScalingParam _param)
        {
            // Parameters the switch does not list use the curve's value at 0.
            float _value = _statCurve.Evaluate(0f);

            switch (_param)
            {
                default:
                    break;

                case StatScalingParam.Rarity:
                    // Rarity is mapped to 0..1 by its position in the enum. Example: with five
                    // rarity values, the third (index 2) reads the curve at 2/4 = 0.5.
                    _value = _statCurve.Evaluate(((int)Rarity / (float)(System.Enum.GetValues(typeof(Rarity)).Length - 1)));
                    break;

                case StatScalingParam.ManaCharged:

                    // Spells that can build a charge use the charged mana as a fraction of the
                    // maximum. Example: 30 of 60 reads the curve at 0.5.
                    if(Stats.ChargingBehavior != ChargingBehavior.CannotCharge && Stats.ChargingBehavior != ChargingBehavior.FireAtMin)
                    {
                        _value = _statCurve.Evaluate((ManaCharge / Stats.MaxChargeValue));
                    }
                    else
                    {
                        // Spells that cannot charge, or that fire at the minimum, use their mana
                        // cost instead: the cost curve is read at the rarity position and the
                        // result is divided by 100. Example: a cost of 40 reads the stat curve at
                        // 0.4.
                        _value = _statCurve.Evaluate(Stats.Graph_ManaCost.Evaluate((int)Rarity / (float)(System.Enum.GetValues(typeof(Rarity)).Length - 1)) / 100f);
                    }

                    break;
            }

            return _value;
        }

        /// <summary>
        /// Checks that the catalog exists, that the type pair is valid and that the catalog holds
        /// it, calling DestroySpell for each failed check. It copies the catalog entry's name,
        /// stats and travel sound onto this instance.
        /// </summary>
        void ValidateSpell()
        {
            if(!SpellCatalog.GetCatalog())
            {
                DestroySpell();
            }

            if(!SpellType.IsValidType((int)PrimaryType, (int)SecondaryType))
            {
                DestroySpell();
            }

            if(!SpellCatalog.GetCatalog().ContainsSpellOfType(PrimaryType, SecondaryType))
            {
                DestroySpell();
            }
            else
            {
                Spell _s = SpellCatalog.GetCatalog().GetSpellOfType(PrimaryType, SecondaryType);

                // The GameObject is renamed after the catalog entry.
                name = _s.Name;
                Stats = _s.Stats;
                TravelSound = _s.spellTravel;
            }

            if(!Stats)
            {
                DestroySpell();
            }
        }

        #endregion

        #region RESETTING INSTANCES
        /// <summary>
        /// Fully resets the spell on start up.
        /// </summary>
        public void InitializeSpell()
        {
            // Stats set earlier by SetSpellData or ValidateSpell take priority; otherwise the
            // catalog entry for the type pair supplies them.
            if (!Stats)
            {
                Stats = SpellCatalog.GetCatalog().GetSpellOfType(PrimaryType, SecondaryType).Stats;
            }

            // Returning without setting m_initialized makes FixedUpdate try again on the next
            // step.
            if (!Stats)
            {
                Debug.LogError("No stats!");
                return;
            }

            // Set base stats from configured curves and scaling parameters
            m_baseDamage = GetCurvedStat(Stats.Graph_BaseDamage, Stats.SP_BaseDamage);
            m_basePushForce = GetCurvedStat(Stats.Graph_BasePushForce, Stats.SP_PushForce);
            m_baseSpeed = GetCurvedStat(Stats.Graph_BaseSpeed, Stats.SP_BaseSpeed);
            m_baseSize = GetCurvedStat(Stats.Graph_BaseSize, Stats.SP_BaseSize);
            // Lifetime and range are fixed for this instance here, while the other base values are
            // scaled over the flight by HandleDynamicValues.
            m_lifetime = GetCurvedStat(Stats.Graph_Lifetime, Stats.SP_Lifetime);
            m_range = GetCurvedStat(Stats.Graph_Range, Stats.SP_Range);
            m_baseTrackingRate = GetCurvedStat(Stats.Graph_BaseTrackingRate, Stats.SP_TrackingRate);

            // Ensure damage timer dictionary initialized
            m_damageTimers = new Dictionary<GameObject, float>();

            // Debug output
            if (enableDebugMessages)
            {
                Debug.Log($"Spell was initialized with the following stats: Damage: {m_baseDamage} | Push Force: {m_basePushForce} | Speed: {m_baseSpeed} | Size: {m_baseSize} | Lifetime: {m_lifetime} | Range: {m_range} | Tracking Rate: {m_baseTrackingRate}");
            }

            // Set RB stats
            GetComponent<Rigidbody>().useGravity = Stats.GravityFactor == 0f ? false : true;
            // A GravityFactor of zero turns Rigidbody gravity off and leaves mass at 1; any other
            // value turns gravity on and also becomes the mass.
            GetComponent<Rigidbody>().mass = (Stats.GravityFactor == 0f ? 1f : Stats.GravityFactor);

            // Starts the travel sound for this flight.
            ResetSpellAudio();

            // GPU instancing is turned off on every descendant material on WebGL and on elsewhere;
            // colors are applied here only off WebGL.
            ToggleAllGPUInstancing(transform, Application.platform != RuntimePlatform.WebGLPlayer);

            if (Application.platform != RuntimePlatform.WebGLPlayer)
            {
                UpdateColors();
            }

            // Set last so a failure above leaves the spell uninitialized.
            m_initialized = true;
        }

        /// <summary>
        /// Walks all descendants recursively, but not the root itself, setting instancing on every
        /// material of each renderer it finds.
        /// </summary>
        void ToggleAllGPUInstancing(Transform parent, bool _state)
        {
            foreach(Transform child in parent)
            {
                if(child.GetComponent<Renderer>() && child.GetComponent<Renderer>().materials.Length > 0)
                {
                    foreach (Material m in child.GetComponent<Renderer>().materials)
                    {
                        m.enableInstancing = _state;
                    }
                }

                ToggleAllGPUInstancing(child, _state);
            }
        }

        /// <summary>
        /// Resets the spell's state variables without revalidating properties. <br />
        /// Clears any player-facing messages related to the spell. <br />
        /// WARNING: Do not use this function to clear out properties like Spell Type. Use InitializeSpell() instead.
        /// </summary>
        public void ResetInstance()
        {
            // Clear out trails
            foreach (TrailRenderer _tr in Color1Trails)
            {
                // Clearing the trails stops a reused instance from drawing a streak from where it
                // was last.
                _tr.Clear();
            }

            foreach (TrailRenderer _tr in Color2Trails)
            {
                _tr.Clear();
            }

            foreach (TrailRenderer _tr in Color3Trails)
            {
                _tr.Clear();
            }

            foreach (TrailRenderer _tr in Color4Trails)
            {
                _tr.Clear();
            }

            // Reset properties
            Damage = m_baseDamage;
            PushForce = m_basePushForce;
            // Current values return to the bases from InitializeSpell, and the curves reapply on
            // the next step.
            Speed = m_baseSpeed;
            Size = m_baseSize;
            TrackingRate = m_baseTrackingRate;

            // Both progress counters restart, so the percentile and the lifetime and range checks
            // start over.
            DistanceTravelled = 0f;
            FlightTime = 0f;

            // Fall speed is cleared and the spell may move again.
            m_vertVel = 0f;
            m_canMove = true;

            // The dictionary is replaced and the ticked list emptied, dropping pending ticks from
            // the previous use.
            m_damageTimers = new Dictionary<GameObject, float>();
            m_timedObjects.Clear();

            // Reset audio
            ResetSpellAudio();
        }

        private void ResetSpellAudio()
        {
            // Nothing happens when no travel clip is set.
            if(TravelSound)
            {
                if(!GetComponent<AudioSource>())
                {
                    // An AudioSource is added the first time one is needed.
                    gameObject.AddComponent<AudioSource>();
                }

                // The source is looked up and given its clip only once; later calls reuse it with
                // the clip set then.
                if(!aSource)
                {
                    aSource = GetComponent<AudioSource>();
                    aSource.clip = TravelSound;
                    aSource.loop = false;
                }

                // Stopping first makes every reset play the clip from the beginning.
                aSource.Stop();
                aSource.Play();
            }
        }
        /// <summary>
        /// Updates the color of all component elements of the spell locally
        /// </summary>
        private void UpdateColors()
        {
            // Alpha is forced to opaque on all four colors; trails still fade because their end
            // color is built with alpha 0 below.
            SpellColor1.a = 1f;
            SpellColor2.a = 1f;
            SpellColor3.a = 1f;
            SpellColor4.a = 1f;

            if(Color1Meshes.Length > 0)
            {
                foreach(MeshRenderer _mr in Color1Meshes)
                {
                    // Standard-shader materials take the color as emission.
                    if(_mr.material.shader.name == "Standard")
                    {
                        _mr.material.SetColor("_EmissionColor", SpellColor1);
                    }
                    else if(_mr.material.shader.name == "Particles/Additive")
                    {
                        _mr.material.SetColor("_TintColor", SpellColor1);
                    }
                    else
                    {
                        _mr.material.color = SpellColor1;
                    }
                }
            }

            if (Color2Meshes.Length > 0)
            {
                foreach (MeshRenderer _mr in Color2Meshes)
                {
                    if (_mr.material.shader.name == "Standard")
                    {
                        _mr.material.SetColor("_EmissionColor", SpellColor2);
                    }
                    else if (_mr.material.shader.name == "Particles/Additive")
                    {
                        _mr.material.SetColor("_TintColor", SpellColor2);
                    }
                    else
                    {
                        _mr.material.color = SpellColor2;
                    }
                }
            }

            if (Color3Meshes.Length > 0)
            {
                foreach (MeshRenderer _mr in Color3Meshes)
                {
                    if (_mr.material.shader.name == "Standard")
                    {
                        _mr.material.SetColor("_EmissionColor", SpellColor3);
                    }
                    else if (_mr.material.shader.name == "Particles/Additive")
                    {
                        _mr.material.SetColor("_TintColor", SpellColor3);
                    }
                    else
                    {
                        _mr.material.color = SpellColor3;
                    }
                }
            }

            if (Color4Meshes.Length > 0)
            {
                foreach (MeshRenderer _mr in Color4Meshes)
                {
                    if (_mr.material.shader.name == "Standard")
                    {
                        _mr.material.SetColor("_EmissionColor", SpellColor4);
                    }
                    else if (_mr.material.shader.name == "Particles/Additive")
                    {
                        _mr.material.SetColor("_TintColor", SpellColor4);
                    }
                    else
                    {
                        _mr.material.color = SpellColor4;
                    }
                }
            }

            if (Color1Particles.Length > 0)
            {
                foreach (ParticleSystemRenderer _psr in Color1Particles)
                {
                    // The main module is a handle to the particle system's settings, so setting
                    // startColor on this local copy changes the system itself.
                    ParticleSystem.MainModule _pMain = _psr.gameObject.GetComponent<ParticleSystem>().main;
                    _pMain.startColor = SpellColor1;
                }
            }

            if (Color2Particles.Length > 0)
            {
                foreach (ParticleSystemRenderer _psr in Color2Particles)
                {
                    ParticleSystem.MainModule _pMain = _psr.gameObject.GetComponent<ParticleSystem>().main;
                    _pMain.startColor = SpellColor2;
                }
            }

            if (Color3Particles.Length > 0)
            {
                foreach (ParticleSystemRenderer _psr in Color3Particles)
                {
                    ParticleSystem.MainModule _pMain = _psr.gameObject.GetComponent<ParticleSystem>().main;
                    _pMain.startColor = SpellColor3;
                }
            }

            if (Color4Particles.Length > 0)
            {
                foreach (ParticleSystemRenderer _psr in Color4Particles)
                {
                    ParticleSystem.MainModule _pMain = _psr.gameObject.GetComponent<ParticleSystem>().main;
                    _pMain.startColor = SpellColor4;
                }
            }

            if (Color1Trails.Length > 0)
            {
                foreach (TrailRenderer _tr in Color1Trails)
                {
                    _tr.startColor = SpellColor1;
                    // Each trail fades to the same hue with zero alpha at its tail.
                    _tr.endColor = new Color(SpellColor1.r, SpellColor1.g, SpellColor1.b, 0f);
                }
            }

            if (Color2Trails.Length > 0)
            {
                foreach (TrailRenderer _tr in Color2Trails)
                {
                    _tr.startColor = SpellColor2;
                    _tr.endColor = new Color(SpellColor2.r, SpellColor2.g, SpellColor2.b, 0f);
                }
            }

            if (Color3Trails.Length > 0)
            {
                foreach (TrailRenderer _tr in Color3Trails)
                {
                    _tr.startColor = SpellColor3;
                    _tr.endColor = new Color(SpellColor3.r, SpellColor3.g, SpellColor3.b, 0f);
                }
            }

            if (Color4Trails.Length > 0)
            {
                foreach (TrailRenderer _tr in Color4Trails)
                {
                    _tr.startColor = SpellColor4;
                    _tr.endColor = new Color(SpellColor4.r, SpellColor4.g, SpellColor4.b, 0f);
                }
            }
        }

        /// <summary>
        /// Damages the instance by reducing its remaining mana and expending the instance when it hits zero.
        /// </summary>
        /// <param name="_damage">The damage to apply.</param>
        public void DamageSpell(float _damage)
        {
            // Mana acts as this instance's health when another spell damages it.
            ManaCharge -= _damage;

            if(ManaCharge <= 0f)
            {
                // Clamped so the value never goes below zero. Example: 25 mana hit for 30 is set
                // to 0 and the spell expires.
                ManaCharge = 0f;

                // An expired spell goes back to the source wand's cache when there is one and is
                // destroyed otherwise.
                if(SourceWand)
                {
                    SourceWand.CacheSpellInstance(gameObject);
                }
                else
                {
                    DestroySpell();
                }
            }
        }

        /// <summary>
        /// Destroys the spell instance.
        /// </summary>
        public void DestroySpell()
        {
            // With the debug flag set, nothing is destroyed.
            if(forcePersistForTesting)
            {
                return;
            }

            Destroy(gameObject);
        }

        #endregion

        #region SETTERS & GETTERS

        /// <summary>
        /// Null is ignored, so the existing Stats stay. InitializeSpell fetches from the catalog
        /// only when Stats is empty and computes the base values from it, so these stats take full
        /// effect only when set before initialization.
        /// </summary>
        public void SetSpellData(SpellStats _stats)
        {
            if(!_stats)
            {
                return;
            }

            Stats = _stats;
        }

        /// <summary>
        /// The owner ID decides self-hits in HandlePlayerHit and which client applies wall damage.
        /// </summary>
        public void SetOwnerViewID(int _ownerViewID)
        {
            OwnerViewID = _ownerViewID;
        }

        /// <summary>
        /// Searches Player-tagged objects for the one whose PhotonView ID matches. If several
        /// match, the last one wins, and if none match, Target keeps its previous value.
        /// </summary>
        public void SetTargetViewID(int _targetViewID)
        {
            // Get all player base scripts present in the game's scene.
            GameObject[] _players = GameObject.FindGameObjectsWithTag("Player");

            for(int i = 0; i < _players.Length; i++)
            {
                // For each player, if it has a player base script and its view id is equal to the target view id,
                // assign its game object to the target property.
                if(_players[i].GetComponent<PlayerBase>() && _players[i].GetComponent<PlayerBase>().photonView.ViewID == _targetViewID)
                {
                    Target = _players[i];
                }
            }
        }

        /// <summary>
        /// The first wand set stays, and later calls and null are ignored. Setting a wand also
        /// copies its four colors onto the spell.
        /// </summary>
        public void SetSourceWand(NewWandScript _sourceWand)
        {
            if(SourceWand)
            {
                return;
            }

            if(!_sourceWand)
            {
                return;
            }

            SourceWand = _sourceWand;

            SetBaseColors(SourceWand.SpellColor1, SourceWand.SpellColor2, SourceWand.SpellColor3, SourceWand.SpellColor4);
        }

        /// <summary>
        /// Colors are applied at once through UpdateColors, on every platform.
        /// </summary>
        public void SetBaseColors(Color _color1, Color _color2, Color _color3, Color _color4)
        {
            SpellColor1 = _color1;
            SpellColor2 = _color2;
            SpellColor3 = _color3;
            SpellColor4 = _color4;

            UpdateColors();
        }

        #endregion

        #region INTERNAL PROPERTIES

        /// <summary>
        /// Whether or not the spell instance has been initialized. Do not call this manually.
        /// </summary>
        private bool m_initialized = false;

        /// <summary>
        /// The base damage of the spell instance.
        /// </summary>
        [SerializeField] private float m_baseDamage = 0f;

        /// <summary>
        /// The base push force of the spell instance.
        /// </summary>
        [SerializeField] private float m_basePushForce = 0f;

        /// <summary>
        /// The base speed of the spell instance.
        /// </summary>
        [SerializeField] private float m_baseSpeed = 0f;

        /// <summary>
        /// Downward speed built up while a terrain-travelling spell is airborne; landing and
        /// ResetInstance clear it.
        /// </summary>
        [SerializeField] private float m_vertVel = 0f;
        /// <summary>
        /// True while the terrain probes find ground; a grounded spell skips HandleFlightTravel.
        /// </summary>
        [SerializeField] private bool m_onGround = false;

        /// <summary>
        /// The base size of the spell instance.
        /// </summary>
        [SerializeField] private float m_baseSize = 0f;

        /// <summary>
        /// The base tracking rate of the spell instance.
        /// </summary>
        [SerializeField] private float m_baseTrackingRate = 0f;

        /// <summary>
        /// The lifetime of the spell instance <b>if Stats.LimitLifespan</b> is TRUE.
        /// </summary>
        [SerializeField] private float m_lifetime = 0f;

        /// <summary>
        /// The range of the spell instance <b>if Stats.LimitRange</b> is TRUE.
        /// </summary>
        [SerializeField] private float m_range = 0f;

        #endregion

        #region EDITOR PROPERTIES

        /// <summary>
        /// The network id of the player that fired the spell.
        /// </summary>
        [Header("Photon IDs")]
        [Tooltip("The network ID of the player that fired the spell.")]
        [ReadOnly] public int OwnerViewID;

        /// <summary>
        /// The wand that cast this spell
        /// </summary>
        [Tooltip("The wand that cast this spell")]
        [ReadOnly] public NewWandScript SourceWand;

        /// <summary>
        /// The name of the stat block the spell's current stats represent.
        /// </summary>
        [Header("Spell Stats")]
        [Tooltip("The name of the spell inherited from the catalog spell stats.")]
        [ReadOnly] public string SpellName;

        /// <summary>
        /// The primary type of the spell
        /// </summary>
        [Tooltip("The primary type of the spell")]
        public SpellPrimaryType PrimaryType;

        /// <summary>
        /// Together with PrimaryType this selects the catalog entry; barrier interaction depends
        /// only on PrimaryType.
        /// </summary>
        [Tooltip("The secondary type of the spell")]
        public SpellSecondaryType SecondaryType;

        /// <summary>
        /// The rarity of the spell instance.
        /// </summary>
        [Tooltip("The secondary type of the spell")]
        [ReadOnly] public Rarity Rarity;

        /// <summary>
        /// The type of spell instance with configurable stat blocks.
        /// </summary>
        [Tooltip("The stats inherited from the SpellCatalog singleton")]
        [ReadOnly] public SpellStats Stats;

        /// <summary>
        /// The damage of the spell instance.
        /// </summary>
        [Header("Spell Values")]
        [Tooltip("The current power of the spell")]
        [ReadOnly] public float Damage;

        /// <summary>
        /// The amount of force with which any player hit by the spell instance is pushed.
        /// </summary>
        [Tooltip("The current pushing power of the spell")]
        [ReadOnly] public float PushForce;

        /// <summary>
        /// The speed at which the spell instance travels.
        /// </summary>
        [Tooltip("The current speed of the spell")]
        [ReadOnly] public float Speed;

        /// <summary>
        /// The base size of the spell instance.
        /// </summary>
        [Tooltip("The current size of the spell")]
        [ReadOnly] public float Size;

        /// <summary>
        /// The game object considered the "target" when the spell tracks targets.
        /// </summary>
        [Tooltip("The current target of the spell")]
        [ReadOnly] public GameObject Target;

        /// <summary>
        /// Recomputed each step from m_baseTrackingRate and the tracking-rate-over-time curve.
        /// </summary>
        [Tooltip("The degrees per second that the spell will change directions to point towards the target")]
        [ReadOnly] public float TrackingRate;

        /// <summary>
        /// Amount of time elapsed during the spell's flight.
        /// </summary>
        [Tooltip("The seconds elapsed since the spell was cast")]
        [ReadOnly] public float FlightTime;

        /// <summary>
        /// Cumulative range of spell travel.
        /// </summary>
        [Tooltip("Cumulative distance travelled since the spell was cast.")]
        [ReadOnly] public float DistanceTravelled;

        /// <summary>
        /// Remaining mana to change into properties for the spell instance.
        /// </summary>
        [Tooltip("Amount of mana expended when the spell was fired")]
        [ReadOnly] public float ManaCharge;

        /// <summary>
        /// The first element color of the spell instance.
        /// </summary>
        [Header("Spell Colors")]
        public Color SpellColor1;
        
        /// <summary>
        /// The second element color of the spell instance.
        /// </summary>
        public Color SpellColor2;

        /// <summary>
        /// The third element color of the spell instance.
        /// </summary>
        public Color SpellColor3;

        /// <summary>
        /// The fourth element color of the spell instance.
        /// </summary>
        public Color SpellColor4;

        /// <summary>
        /// ResetSpellAudio fills in aSource when a travel clip is set.
        /// </summary>
        [Header("Spell Audio")]
        public AudioSource aSource;
        /// <summary>
        /// ValidateSpell can set this from the catalog, and ResetSpellAudio plays only when it is
        /// set.
        /// </summary>
        public AudioClip TravelSound;

        /// <summary>
        /// Forces the spell instance to remain in play even if it would normally be destroyed or cached.
        /// </summary>
        [Header("Debug")]
        [Tooltip("Force the spell to remain in play even when they would normally be destroyed. WARNING - THIS WILL CAUSE GAME-BREAKING ERRORS")]
        public bool forcePersistForTesting = false;

        /// <summary>
        /// Forces the spell instance to update its component colors on update.
        /// </summary>
        [Tooltip("Force the spell to update its component colors on update. WARNING - THIS WILL CAUSE PERFORMANCE ISSUES IF ENABLED DURING GAMEPLAY")]
        public bool realtimeColors = false;

        /// <summary>
        /// Allows the spell instance to provide verbose debug outputs
        /// </summary>
        [Tooltip("Show debug messages for this spell")]
        public bool enableDebugMessages = false;

        #endregion
    }

}
