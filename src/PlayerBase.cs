/*
 * Drives a player character in a Photon-networked Unity match. The owning client reads keyboard
 * and mouse input every frame to move, aim the camera pivot, switch among six inventory slots,
 * fire wands, drink potions and drain energy from scene objects, while copies owned by other
 * clients skip input and only react to RPCs. Update runs the input chain in a fixed order (mouse
 * capture, mobility, movement, items, inventory, potion), FixedUpdate regenerates mana, and
 * coroutines time the cooldowns, potion drinking and the hand-off to spectating. Health, mana,
 * build energy, the equipped item and the Inventory list are shared by nearly every method, and on
 * the owning client Inventory slot 5 always holds BuildWand. Damage and defeat arrive through the
 * ProjectileHit and PlayerDefeated RPCs, which remote copies forward to the local player's
 * instance, and they end in HandleDefeat dropping items and handing the view over to spectating.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PlayerBase : MonoBehaviourPunCallbacks
{
    #region Variables (Regular)

    /// <summary>
    /// Health is kept between 0 and 100 by DoDamage and HandleDrankPotion. The HUD draws it at 2.5
    /// width units per point, so full health is 250 wide.
    /// </summary>
    [Header("Player Start Stats"), Range(0, 100)]
    public float Health = 100;
    /// <summary>
    /// Mana gained per second while the player is neither firing nor charging. HandleMana scales it
    /// by the fixed timestep, so at 10 per second an empty bar refills in about 10 seconds.
    /// </summary>
    [Range(0, 100)]
    public float ManaRegenRate = 10;
    /// <summary>
    /// Seconds of real time, unaffected by time scale, during which ManaEmpty holds mana at zero
    /// before regeneration may resume.
    /// </summary>
    [Range(0, 5)]
    public float ManaExhaustedDelay = 3;

    /// <summary>
    /// Upward speed set at the start of a jump. Gravity of 20 then removes 20 per second, so a jump
    /// speed of 10 rises for about half a second.
    /// </summary>
    [Header("Movement Values"), ReadOnly]
    public float jumpSpeed = 10.0f;
    [ReadOnly]
    public float baseSpeed = 8.0f;
    [ReadOnly]
    public float sprintSpeed = 15f;      //Speed while holding shift
    [ReadOnly]
    public float camSpeed = 5;           //Speed while moving camera
    [ReadOnly]
    public float gravity = 20.0f;

    /// <summary>
    /// External push added on top of input movement. HandleMovementInput halves it every frame and
    /// zeroes it once its length drops below 0.1, so a push of 10 fades out after seven frames.
    /// </summary>
    [HideInInspector]
    public Vector3 ForceVelocity = Vector3.zero;

    /// <summary>
    /// Per-frame camera input from each held I, J, K or L key, added to the mouse deltas before
    /// camSpeed is applied. For example, 0.5 × 5 gives 2.5 degrees per frame.
    /// </summary>
    [Header("Rotation Data"), Tooltip("Rotation weight given to keyboard rotation inputs"), ReadOnly]
    public float keySensitivity = 0.5f;

    /// <summary>
    /// StopDrain resets this to 0.
    /// </summary>
    [Header("Drain Stats"), ReadOnly]
    public float drainSpeed = 0.5f;

    /// <summary>
    /// Active slow fractions, each already clamped to 0..1. Duplicates are allowed, and
    /// CalcSlowPerc combines them.
    /// </summary>
    private List<float> m_slowEffects = new List<float>();
    private float m_currentSpeed;
    private bool m_spectating = false;
    /// <summary>
    /// Counts consecutive airborne frames without a jump, so the Fall trigger fires only on the
    /// third such frame and brief losses of ground contact are ignored.
    /// </summary>
    private int m_jumpOffset = 0;
    private float m_yRot;
    /// <summary>
    /// Height above the player's origin at which HandleCamPivot places the camera pivot.
    /// </summary>
    private float m_heightOffset = 1;
    /// <summary>
    /// Gate for starting a wand fire. It is cleared when fire begins and restored by WaitAfterFire
    /// half a second after release, so a held input starts only one FireWand per press.
    /// </summary>
    private bool m_canStartFire = true;

    private bool m_outOfBounds = false;

    private Vector3 m_forwardVelocity = Vector3.zero;
    private Vector3 m_horizontalVelocity = Vector3.zero;
    private Vector3 m_upwardVelocity = Vector3.zero;
    private Vector3 m_moveDirection = Vector3.zero;

    [SerializeField]
    private bool m_building = false;

    private Vector3 m_magicDir;
    private float m_gScale;
    /// <summary>
    /// Anchored positions for SelectionBorder, indexed by activeItemNum. Entries 0 to 4 are the
    /// regular slots and entry 5 is the build wand slot, so the array length must match the
    /// six-slot inventory.
    /// </summary>
    private Vector2[] m_selectSpots = new Vector2[6]
    {
        new Vector2(-240, 60), new Vector2(-190, 60), new Vector2(-140, 60), new Vector2(-90, 60), new Vector2(-40, 60), new Vector2(-190, 110)
    };

    /// <summary>
    /// Whether the player asked for a captured cursor (Alt toggles it, left click sets it). Open
    /// menus still override it in HandleMouseCapture.
    /// </summary>
    private bool m_mouseLocked = false;
    private bool m_usingMenu = false;
    /// <summary>
    /// True from a valid drain start until StopDrain or UnequipAllItems. While it is true the wand
    /// will not fire and the drain beam's end is not pulled back to the hand.
    /// </summary>
    private bool m_canDrain = false;
    private bool m_casting = false;
    /// <summary>
    /// Set once a drain tick has run while the input is held. On release it decides whether
    /// StopDrain still has to run.
    /// </summary>
    private bool m_draining = false;
    /// <summary>
    /// Tracks whether build energy sits at the 500 cap, so HandleEnergy can tell each new crossing
    /// of the cap.
    /// </summary>
    private bool m_energyFull = false;
    #endregion

    #region Variables (Properties)
    public bool Building { get { return m_building; } }
    /// <summary>
    /// True from the start of a drink until HandleDrankPotion. While set, item and inventory inputs
    /// are skipped.
    /// </summary>
    public bool Drinking { get; private set; } = false;
    public bool Spectating { get { return m_spectating; } set { m_spectating = value; } }
    /// <summary>
    /// Set once by HandleDefeat. It blocks further input handling and repeated defeat handling.
    /// </summary>
    public bool Defeated { get; private set; } = false;
    public bool CanMove { get; private set; } = true;
    public float Speed { get { return m_currentSpeed; } private set { m_currentSpeed = value; } }
    public bool Sprinting { get; private set; } = false;
    public bool Jumped { get; private set; } = false;
    public bool InAir { get; private set; } = false;
    public bool InStorm { get; set; } = false;
    /// <summary>
    /// Read by SwitchToSpectatorMode to skip its three-second wait.
    /// </summary>
    public bool OutOfBounds { get { return m_outOfBounds; } set { m_outOfBounds = value; } }
    public bool ManaBurnout { get; private set; } = false;
    public bool ManaOnCooldown { get; private set; } = false;
    /// <summary>
    /// Ray from the main camera through the screen centre, rebuilt at the end of HandleInputs. The
    /// drain code runs before that rebuild, so it reads the previous frame's ray.
    /// </summary>
    public Ray MagicRay { get; private set; }
    #endregion

    #region Variables (Inspector Exposed)
    [Header("Internal References"), Tooltip("Stores the Character Controller reference"), ReadOnly]
    public CharacterController CharacterController;
    [Tooltip("Stores the Animator reference"), ReadOnly]
    public Animator Animator;
    [Tooltip("Hinge location for head rotations"), ReadOnly]
    public GameObject NeckPivot;
    [Tooltip("Left Hand reference"), ReadOnly]
    public Transform LeftHand;
    [Tooltip("Drain Beam line renderer reference"), ReadOnly]
    public LineRenderer DrainBeam;
    [Tooltip("Right Hand reference"), ReadOnly]
    public Transform RightHand;
    [Tooltip("Build Wand reference"), ReadOnly]
    public GameObject BuildWand;

    [Header("External References"), Tooltip("Stores the Audio Manager reference"), ReadOnly]
    public AudioManager AudioManager;
    [Tooltip("Stores the Spectator Controller reference"), ReadOnly]
    public SpectatorController SpectatorController;
    [Tooltip("Focal point for camera rotations"), ReadOnly]
    public Transform CameraPivot;

    [Header("Item References"), Tooltip("Stores the Active Wand script"), ReadOnly]
    public NewWandScript ActiveWandScript;
    [Tooltip("Stores the Active Potion script"), ReadOnly]
    public PotionScript ActivePotionScript;
    /// <summary>
    /// The object carrying MaterialDrainValue, which may be an ancestor of the collider that was
    /// hit. It is set by CheckForDrainScript.
    /// </summary>
    [Tooltip("Stores the Drain Target reference"), ReadOnly]
    public  GameObject DrainTarget;
    /// <summary>
    /// The exact collider object hit when the drain started. The hold loop stops the drain as soon
    /// as the ray hits any other object.
    /// </summary>
    [Tooltip("Stores the Drain Target reference"), ReadOnly]
    public GameObject DrainedTarget;

    [Header("UI References"), Tooltip("Stores the end-of-round UI reference"), ReadOnly]
    public RoundOverDisplay RoundOverDisplay;
    [Tooltip("Stores the counter for players defeated"), ReadOnly]
    public DefeatedCounterDisplay DefeatCounter;
    [Tooltip("Stores the UI canvas"), ReadOnly]
    public CanvasHandler CanvasHandler;
    [Tooltip("Stores the hit marker UI"), ReadOnly]
    public HitMarker HitMarker;
    [Tooltip("Pause and Quit script reference"), ReadOnly]
    public PauseAndQuit PauseAndQuit;

    [Tooltip("Item UI reference"), ReadOnly]
    public ItemUI ItemUI;
    [Tooltip("Inventory selection border reference"), ReadOnly]
    public RectTransform SelectionBorder;
    [Tooltip("Health bar text display"), ReadOnly]
    public Text HealthText;
    [Tooltip("Health bar rect reference"), ReadOnly]
    public RectTransform HealthBar;
    [Tooltip("Mana bar text display"), ReadOnly]
    public Text ManaText;
    [Tooltip("Mana bar rect reference"), ReadOnly]
    public RectTransform ManaBar;
    [Tooltip("Charge bar rect reference"), ReadOnly]
    public RectTransform ChargeBar;
    [Tooltip("Energy bar text display"), ReadOnly]
    public Text EnergyText;
    [Tooltip("Energy bar rect reference"), ReadOnly]
    public RectTransform EnergyBar;
    /// <summary>
    /// Current mana, from 0 to 100. ExpendMana spends it and HandleMana refills it.
    /// </summary>
    [Range(0, 100)]
    public float Mana;
    /// <summary>
    /// Build energy, recomputed every frame from BuildEnergies and clamped to 0..500 by
    /// HandleEnergy.
    /// </summary>
    [Range(0, 500)]
    public float BuildEnergy;

    /// <summary>
    /// Only y is written, from the camera pivot's yaw, and then applied to the player's rotation,
    /// so the player faces the camera direction.
    /// </summary>
    [Tooltip("Euler representation of the player's current rotation"), ReadOnly]
    public Vector3 CurrentRotation = new Vector3();
    [Tooltip("Euler representation of the camera pivot point's current rotation"), ReadOnly]
    public Vector3 PivotRotation = new Vector3();

    //Stores the active item and last active item
    [Header("Inventory Items"), ReadOnly]
    public int activeItemNum;
    /// <summary>
    /// Last regular slot (0 to 4) chosen. Q returns to it when leaving build mode, and DropItem
    /// restores it when the build wand is dropped.
    /// </summary>
    [ReadOnly]
    public int m_lastItemNum;
    //Stores their equipped wand
    [ReadOnly]
    public GameObject ActiveWand;
    //Stores their equipped potion
    [ReadOnly]
    public GameObject ActivePotion;

    //Stores the player's inventory
    [ReadOnly] public List<GameObject> Inventory;
    //Stores the player's active item
    [ReadOnly] public GameObject EquippedItem;
    //Stores the player's health potion
    [ReadOnly] public GameObject HealthPotion;

    /// <summary>
    /// Set by UpdateCastAnims. While RepeatFire or Charging is true, HandleMana does not regenerate
    /// mana.
    /// </summary>
    [Header("Fire Inputs"), ReadOnly]
    public bool RepeatFire = false;
    [ReadOnly]
    public bool Charging = false;

    [ReadOnly]
    public float gainedEnergy = 0;
    [Header("Misc"), ReadOnly]
    public EnergyList BuildEnergies;
    /// <summary>
    /// Player whose projectile last damaged this one. SwitchToSpectatorMode spectates them after
    /// defeat.
    /// </summary>
    [ReadOnly]
    public PlayerBase LastAttacker;

    //Stores groups of audio clips based on key values
    [ReadOnly]
    public List<AudioClip> EmoteAudioLoops;
    #endregion

    #region Variables (Debug)
    [Header("Debug")]
    public bool enableDebugMessages = false;
    #endregion

    #region Core Functions
    private void Awake()
    {
        // Runs before the connection check, so remote copies also get their inventory set up.
        InitializePlayer();
        if(PhotonNetwork.IsConnected)
        {
            // Only the owning client publishes its "remaining" custom property as true.
            // HandleDefeat sets it back to false.
            if(!IsNetworkPlayer())
            {
                Hashtable tempHash = new Hashtable();
                tempHash.Add("remaining", true);

                PhotonNetwork.LocalPlayer.SetCustomProperties(tempHash);
            }
        }
    }

    /// <summary>
    /// Mana regeneration runs on the fixed timestep so its rate does not depend on frame rate.
    /// Remote copies skip it.
    /// </summary>
    private void FixedUpdate()
    {
        if (IsNetworkPlayer())
            return;

        HandleMana();
    }

    void Update()
    {
        // Remote copies are driven only by RPCs, so everything after this return runs only on the
        // owning client or offline.
        if (IsNetworkPlayer())
            return;

        AdjustedMouse();

        HandleSpectate();

        HandleInputs();
        HandleCamPivot();
        HandleEnergy();
        UpdateHUDValues();

        // Moves the inventory highlight to the active slot. activeItemNum must stay within 0..5 or
        // this lookup throws.
        SelectionBorder.anchoredPosition = m_selectSpots[activeItemNum];
        // The build wand stays active and is shown or hidden through its renderer (see
        // SetActiveItem), so the renderer state tells BuildWandRandomizer whether building is on.
        BuildWandRandomizer.isActive = BuildWand.GetComponent<MeshRenderer>().enabled;
        // Animator layer 1 is weighted fully for any equipped non-potion item and dropped to zero
        // for a potion or empty hands. The early return keeps the final line from undoing the
        // first case.
        if(EquippedItem != null)
        {
            if (!EquippedItem.GetComponent<PotionScript>())
            {
                Animator.SetLayerWeight(1, 1);
                return;
            }
        }
        Animator.SetLayerWeight(1, 0);
    }

    /// <summary>
    /// Order matters: HandleMouseCapture sets the cursor lock state that HandleMobility reads to
    /// decide CanMove in the same frame.
    /// </summary>
    void HandleInputs()
    {
        //check if the mouse should be locked or not and adjust accordingly
        HandleMouseCapture();

        // A defeated player keeps mouse handling but gets no movement, items or rotation updates.
        if (Defeated)
            return;

        HandleMobility();

        // While the cursor is free or the animation wheel is open, input and animations are zeroed
        // and only gravity is applied.
        if (!CanMove)
            ResetInputsAndAnims();

        if (CanMove)
        {
            HandleMovementInput();

            // (Not while drinking) : 
            if (!Drinking)
            {
                //Handle item inputs
                HandleItemInputs();
                HandleInventoryInputs();
            }

            // This runs even while drinking; HandlePotionInput itself ignores clicks until
            // Drinking is cleared.
            HandlePotionInput(); //Can only be activated while drinking
        }

        CurrentRotation.y = CameraPivot.eulerAngles.y;      // z should always be equal to 0
        // Lerp with a factor of 1 returns CurrentRotation exactly, so the player snaps to the
        // camera's yaw each frame. The rotation is left as is while the animation wheel or an
        // emote is active.
        transform.eulerAngles = (AnimationWheel.toggleWheel || AnimationWheel.emoteActive) ? transform.eulerAngles : Vector3.Lerp(transform.eulerAngles, CurrentRotation, 1f);
        NeckPivot.transform.eulerAngles = transform.eulerAngles;
        // The beam always starts at the left hand. When no drain is active its end is collapsed
        // onto the same point, so nothing visible is drawn.
        DrainBeam.SetPosition(0, LeftHand.transform.position);
        if (!m_canDrain)
            DrainBeam.SetPosition(1, LeftHand.transform.position);

        // Viewport point (0.5, 0.5) is the centre of the screen, so the ray follows the crosshair.
        MagicRay = Camera.main.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0f));
        Debug.DrawLine(MagicRay.origin, MagicRay.origin + MagicRay.direction * 3f, Color.red);
    }

    void HandleMouseCapture()
    {
        // Any open menu (round-over screen, pause, map or animation wheel) blocks the Alt and
        // click toggles and forces the cursor visible and unlocked, whatever m_mouseLocked says.
        m_usingMenu = (RoundOverDisplay ? RoundOverDisplay.IsRoundOver() : false)
            || (PauseAndQuit ? PauseAndQuit.paused : false) || MapScript.toggleMap || AnimationWheel.toggleWheel;
        if(m_usingMenu == false)
        {
            //Capture Toggle
            if (Input.GetKeyDown(KeyCode.LeftAlt))    // Alt Key
                m_mouseLocked = (m_mouseLocked) ? false : true;
            if (Input.GetMouseButtonDown(0)) // Left Click
                m_mouseLocked = true;
        }
        //Find the current menu settings and adjust the mouse accordingly
        Cursor.visible = (m_mouseLocked == false || m_usingMenu) ? true : false;
        
        // The cursor is locked only when the player asked for it and no menu is open.
        // HandleCamPivot rotates only while the cursor is hidden, and HandleMobility blocks
        // movement while it is unlocked.
        Cursor.lockState = (m_mouseLocked == true && m_usingMenu == false) ? CursorLockMode.Locked : CursorLockMode.None;
    }

    private void HandleCamPivot()
    {
        //Attempt to find the camera pivot when it has not been found
        if(CameraPivot == null)
        {
            // The pivot may not exist yet when the player spawns, so the tag lookup is retried
            // every frame until it succeeds.
            GameObject _cam = GameObject.FindGameObjectWithTag("Camera Pivot");
            if (_cam == null)
                return;
            else CameraPivot = _cam.transform;
        }

        // The pivot follows the player's position every frame, with m_heightOffset added on y,
        // even while the cursor is free.
        CameraPivot.position = new Vector3(transform.position.x, transform.position.y + m_heightOffset, transform.position.z);

        // Move camera if cursor is locked
        if (Cursor.visible == false)
        {
            // AdjustedMouse returns vertical input in x and horizontal input in y, matching Euler
            // pitch and yaw. Pitch is then clamped to the range -65..35 degrees.
            PivotRotation += new Vector3(AdjustedMouse().x * camSpeed, AdjustedMouse().y * camSpeed, 0);
            //prevent the camera from going too high or low
            if (PivotRotation.x > 35)
                PivotRotation.x = 35;
            else if (PivotRotation.x < -65)
                PivotRotation.x = -65;

            //Rotate the pivot point
            CameraPivot.eulerAngles = PivotRotation;
        }
    }

    public void HandleMobility()
    {
        // CanMove is false whenever the animation wheel is open or the cursor is unlocked, so the
        // player cannot walk while using the mouse for menus.
        CanMove = (AnimationWheel.toggleWheel || Cursor.lockState == CursorLockMode.None) ? false : true;
    }

    private void HandleMovementInput()
    {
        //Set sprint state
        Sprinting = Input.GetKey(KeyCode.LeftShift) ? true : false;  //Shift
        // Speed is either sprintSpeed or baseSpeed. Slows are applied later as a factor and are
        // never stored in Speed.
        Speed = Sprinting ? sprintSpeed : baseSpeed;

        // Set animator values
        float speedFactor = Sprinting ? 2 : 1;
        // The blend parameters reach ±2 while sprinting and ±1 while walking.
        Animator.SetFloat("xDir", Input.GetAxis("Horizontal") * speedFactor);
        Animator.SetFloat("yDir", Input.GetAxis("Vertical") * speedFactor);

        // The ground probe is a downward ray from the player's origin, as long as half the
        // controller's height. Gravity still accumulates while the ray hits but the controller
        // reports it is not grounded.
        if (Physics.Raycast(transform.position, Vector3.down, CharacterController.bounds.extents.y))
        {
            if (!CharacterController.isGrounded)
                m_moveDirection.y -= gravity * Time.deltaTime;
            else
            {
                // Landing resets the vertical speed and the airborne counters, so the next fall or
                // jump starts fresh.
                if (InAir)
                {
                    //Start Land
                    InAir = false;
                    Animator.SetTrigger("Land");

                    m_moveDirection.y = 0;

                    Jumped = false;
                    m_jumpOffset = 0;
                }
                // A held jump button jumps again on every grounded frame.
                if (Input.GetButton("Jump"))
                {
                    InAir = true;
                    Animator.SetTrigger("Jump");
                    Jumped = true;

                    m_moveDirection.y = jumpSpeed;
                }
            }
        }
        else // Character is in the air, set loop to fall one anim frame later
        {
            // The first airborne frame sees an offset of 0 and the second sees 1, so Fall triggers
            // on the third frame off the ground unless a jump already set Jumped.
            if (!Jumped && m_jumpOffset > 1) 
            {
                Animator.SetTrigger("Fall");
                InAir = true;
                Jumped = true;
            }
            m_jumpOffset++;
            m_moveDirection.y -= gravity * Time.deltaTime;
        }

        // Velocity slow has a factor from 0 to 1
        float velSlow = CalcSlowPerc();


        //Apply movement
        m_forwardVelocity = Input.GetAxis("Vertical") * transform.forward * Speed * (1 - velSlow);
        // Movement follows the player's own axes. For example, sprinting at 15 with a combined
        // slow of 0.5 gives 7.5 units per second at full input.
        m_horizontalVelocity = Input.GetAxis("Horizontal") * transform.right * Speed * (1 - velSlow);
        m_upwardVelocity = transform.up * m_moveDirection.y;

        // All velocities are per second and are scaled by deltaTime once, here.
        CharacterController.Move((m_forwardVelocity + m_horizontalVelocity + m_upwardVelocity + ForceVelocity) * Time.deltaTime);

        // Player recovers from being stunned
        if(ForceVelocity != Vector3.zero)
        {
            ForceVelocity *= 0.5f;
            ForceVelocity = (Mathf.Abs(ForceVelocity.magnitude) < 0.1f) ? Vector3.zero : ForceVelocity;
        }
    }

    private void HandleItemInputs()
    {
        HandleEnergyDrain();

        //Handle Wand Input
        HandleWand();
    }

    void HandleEnergyDrain()
    {
        // Draining works only with the build wand (slot 5) selected.
        if (activeItemNum != 5)
            return;

        /* Check the key input for initializing an energy drain */
        // Mouse Two, press U to drain 
        if ((Input.GetButtonDown("Fire2") || Input.GetKeyDown(KeyCode.U)) && activeItemNum == 5) //Fire2 is mouse 2
        {
            // A drain starts only when the centre ray, within 40 units, hits an object with a
            // non-depleted MaterialDrainValue on it or on an ancestor, and only while build energy
            // is below the 500 cap.
            if(Physics.Raycast(MagicRay, out RaycastHit hit))
            {
                if (hit.collider != null && CheckForDrainScript(hit.collider.gameObject) && hit.distance <= 40 && BuildEnergy < 500)
                {
                    //Keep obj ref for after prep animation
                    DrainedTarget = hit.collider.gameObject;

                    m_canDrain = true;
                    // Layer 2 carries the drain animation. StopDrain fades it out again through
                    // DrainBeGone.
                    Animator.SetLayerWeight(2, 1);
                    Animator.SetTrigger("RightClick");
                    Animator.SetBool("Drain", true);
                }
            }
        }

        /* Check if the drain state is holding, if so, keep the drain going */
        if (Input.GetButton("Fire2") || Input.GetKey(KeyCode.U))
        {
            // Each held frame re-casts the ray. Aiming at a different object, moving past 40
            // units, hitting nothing, or TryDrain returning false all end the drain.
            if (m_canDrain)
            {
                if(Physics.Raycast(MagicRay, out RaycastHit hit))
                {
                    if (hit.collider.gameObject != DrainedTarget || hit.distance > 40)
                    {
                        StopDrain();
                        return;
                    }
                    DrainBeam.SetPosition(1, hit.point);
                    m_draining = true;
                    //Main drain functionality
                    if (!DrainTarget.GetComponent<MaterialDrainValue>().TryDrain(this))
                        StopDrain();
                }
                else
                {
                    StopDrain();
                }
            }
        }
        /* If not holding or taking energy ext, stop the process*/
        else
        {
            // On release while m_canDrain is still true, only the animator's Drain flag is
            // cleared. StopDrain runs here only when m_canDrain is already false and a drain tick
            // has run.
            if (Input.GetButtonUp("Fire2") || Input.GetKeyUp(KeyCode.U))
            {
                if (m_canDrain)
                    Animator.SetBool("Drain", false);
                else if (m_draining)
                {
                    StopDrain();
                    m_draining = false;
                }
            }
        }
    }

    void HandleInventoryInputs()
    {
        // Returns early when no key was pressed and the wheel did not move, so the switching logic
        // runs only on input frames.
        if(!Input.anyKeyDown && Input.GetAxisRaw("Mouse ScrollWheel") == 0f)
            return;
        // Any inventory input cancels a running emote.
        AnimationWheel.emoteActive = false;
        // Build Wand - Q
        if (Input.GetKeyDown(KeyCode.Q))
        {
            // Q toggles between the build wand slot and the last regular slot; for example, from
            // slot 2 it goes to 5 and back to 2.
            activeItemNum = (activeItemNum == 5) ? m_lastItemNum : 5;
            m_building = (activeItemNum == 5) ? true : false;
            if (enableDebugMessages)
                Debug.Log("Swapping " + (m_building ? "to" : "from") + " build mode.");
            SetActiveItem(Inventory[activeItemNum]);
            UpdateNetworkEquipped();
        }
        else if (Input.GetKeyDown(KeyCode.F) && EquippedItem != null && activeItemNum != 5)
        {
            // F drops the equipped item. It is ignored in build mode.
            DropItem(EquippedItem);
        }
        else if(activeItemNum != 5)
        {
            // Number keys pick slots 0 to 4. Scrolling down moves to the next slot and wraps from
            // 4 to 0; scrolling up moves back and wraps from 0 to 4.
            if (Input.GetKeyDown(KeyCode.Alpha1))
                activeItemNum = 0;
            else if (Input.GetKeyDown(KeyCode.Alpha2))
                activeItemNum = 1;
            else if (Input.GetKeyDown(KeyCode.Alpha3))
                activeItemNum = 2;
            else if (Input.GetKeyDown(KeyCode.Alpha4))
                activeItemNum = 3;
            else if (Input.GetKeyDown(KeyCode.Alpha5))
                activeItemNum = 4;
            else if (Input.GetAxisRaw("Mouse ScrollWheel") < 0f)
                activeItemNum = (activeItemNum == 4) ? 0 : activeItemNum + 1;
            else if (Input.GetAxisRaw("Mouse ScrollWheel") > 0f)
                activeItemNum = (activeItemNum == 0) ? 4 : activeItemNum - 1;

            // The new item is equipped and broadcast only when the slot actually changed.
            // m_lastItemNum is updated only here, so it always holds a regular slot.
            if (m_lastItemNum != activeItemNum)
            {
                if (enableDebugMessages)
                    Debug.Log("Swapping to inventory slot " + (activeItemNum).ToString() + "!");
                SetActiveItem(Inventory[activeItemNum]);
                UpdateNetworkEquipped();
                m_lastItemNum = activeItemNum;
            }
        }
    }

    private void HandleWand()
    {
        //Null check for wands and get the wand script if not null yet
        if(ActiveWand)
        {
            // The script is fetched every frame, so a wand without NewWandScript is caught here
            // before any fire.
            ActiveWandScript = ActiveWand.GetComponent<NewWandScript>();
            if (!ActiveWandScript)
            {
                if (enableDebugMessages)
                    Debug.Log("Player [ID: " + photonView.ViewID + "] does not have a valid wand in their hands.");
                return;
            }
            // Fire starts on the first held frame only. m_canStartFire stays false until half a
            // second after release, and an active drain blocks firing.
            if (Input.GetButton("Fire1") || Input.GetKey(KeyCode.H))
            {
                if (!m_canDrain)
                {
                    if (m_canStartFire)
                    {
                        if (enableDebugMessages)
                            Debug.Log("Player [ID: " + photonView.ViewID + "] has started a few fire input.");
                        m_canStartFire = false;
                        UpdateCastAnims(true, false, true);
                        ActiveWandScript.FireWand();
                    }
                }
            }
            // Release ends the wand with EndFireWand(false), whereas SetActiveItem passes true
            // when a switch interrupts firing.
            if (Input.GetButtonUp("Fire1")
                || Input.GetKeyUp(KeyCode.H))
            {
                if (enableDebugMessages)
                    Debug.Log("Player [ID: " + photonView.ViewID + "] has released a fire input.");
                UpdateCastAnims(false, false, false);
                ActiveWandScript.EndFireWand(false);

                StartCoroutine(WaitAfterFire());
            }
        }
    }

    private void HandlePotionInput()
    {
        //Null check for potions
        if (ActivePotion)
        {
            //If mouse is clicked
            if (Input.GetButtonDown("Fire1") || Input.GetKeyDown(KeyCode.H))
            {
                // A potion is drunk only below full health and when no other drink is running. The
                // stack is reduced up front, before the one-second wait.
                if (!Drinking && Health < 100)
                {
                    //Remove one potion stack
                    ActivePotionScript.stackNumber--;
                    ItemDisplays.itemDisplay.UpdateAmount(ActivePotionScript);

                    ActivePotion.SetActive(true);
                    Drinking = true;
                    Animator.SetLayerWeight(3, 1);
                    Animator.SetTrigger("Drink");
                    StartCoroutine(DrinkPotion());
                }
            }
        }
    }

    public void HandleDrankPotion()
    {
        ActivePotion.SetActive(false);
        // Healing is capped at 100.
        Health += ActivePotionScript.potion.value;
        if (Health > 100)
            Health = 100;
        Animator.SetLayerWeight(3, 0);

        //Leave inventory/destroy
        if (ActivePotionScript.stackNumber <= 0)
        {
            // An emptied stack is dropped from the inventory and then destroyed. When connected,
            // only the master client destroys it through Photon; otherwise it is destroyed
            // locally.
            DropItem(ActivePotionScript.gameObject);

            if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient)
                PhotonNetwork.Destroy(ActivePotionScript.gameObject);
            else Destroy(ActivePotionScript.gameObject);
        }
        Drinking = false;
    }

    void HandleMana()
    {
        if (ManaBurnout || ManaOnCooldown)
            return;

        // Because InitializePlayer sets Mana to 0, the first fixed step after spawning starts
        // ManaEmpty, so mana stays empty for ManaExhaustedDelay seconds before regenerating.
        if(Mana <= 0)
        {
            if (enableDebugMessages)
                Debug.Log("Mana is depleted and will begin recharging after a delay.");

            //When out of mana, start the burnout state
            StartCoroutine(ManaEmpty());
        }
        else if (!Charging && !RepeatFire)
        {
            if(!ManaOnCooldown && Mana < 100)
            {
                // For example, with a fixed step of 0.02 seconds and a rate of 10, each step adds
                // 0.2 mana, capped at 100.
                Mana += ManaRegenRate * Time.fixedDeltaTime;
                Mana = (Mana > 100) ? 100 : Mana;
            }
        }
    }

    private void HandleEnergy()
    {
        // Recomputed from the energy list every frame, so any direct write to BuildEnergy
        // elsewhere is overwritten here.
        BuildEnergy = BuildEnergies.TotalEnergy();
        //Handles exceeding the cap of energy
        if(BuildEnergy >= 500)
        {
            BuildEnergy = 500;
            m_energyFull = true;
        }
        else
        {
            if (BuildEnergy < 0)
                BuildEnergy = 0;
            if(m_energyFull)
            {
                /*energy full popup upon every new exceeding of the limit
                 * udpon reset (not full), reset to false         */
                m_energyFull = false;
            }
        }
    }

    void HandleDefeat()
    {
        // Guard against running twice, since further damage can arrive while health stays at zero.
        if (Defeated)
            return;

        Defeated = true;
        // Tells the room this player is no longer remaining.
        if(PhotonNetwork.IsConnected)
        {
            Hashtable tempHash = new Hashtable();
            tempHash.Add("remaining", false);

            PhotonNetwork.LocalPlayer.SetCustomProperties(tempHash);
        }
        // Clears the item and drain animation layers before the defeat animation plays.
        Animator.SetLayerWeight(1, 0);
        Animator.SetLayerWeight(2, 0);
        Animator.SetTrigger("Defeat");

        //Drop items on floor
        DropAllItems();

        //Switch lastAttackerr to Spectatorr, end scene if no attacker found(shouldn't happen, but catch just in case)
        StartCoroutine(SwitchToSpectatorMode());
    }

    void HandleSpectate()
    {
        // Continues only for an instance owned by another client while connected.
        if (!photonView || !PhotonNetwork.IsConnected || photonView.IsMine)
            return;

        if(!SpectatorController)
        {
            VerifySpectatorController();
        }

        // Once a spectator controller is found and it is not free-flying, the camera pivot follows
        // this player.
        if (m_spectating == true && SpectatorController != null)
        {
            //Handle spectator camera stuff
            if(!SpectatorController.freeFlying)
                HandleCamPivot();
        }
    }

    void VerifySpectatorController()
    {
        // Takes the first SpectatorController in the scene, if there is one.
        SpectatorController[] _controller = FindObjectsOfType<SpectatorController>();
        if (_controller.Length != 0)
            SpectatorController = _controller[0];
    }
    #endregion

    #region Custom Functions
    #region Public

    /// <summary>
    /// Sets the player's next equipped item based on a GameObject variable pushed.
    /// </summary>
    public void SetActiveItem(GameObject _newItem)
    {
        // A null item means an empty slot, so everything is unequipped.
        if (_newItem == null)
        {
            if (enableDebugMessages)
                Debug.Log("Attempting to set active item to a null reference. Unequipping all items.");
            UnequipAllItems();
            return;
        }
        // Objects without ItemBase are accepted only if their tag contains "builder", ignoring
        // case. Anything else is hidden and the hands are emptied.
        if (!_newItem.GetComponent<ItemBase>() && !_newItem.tag.ToLower().Contains("builder"))
        {
            if(enableDebugMessages)
                Debug.Log("Attempting to set active item to a gameobject that is not an item. Unequipping all items.");
            _newItem.SetActive(false);
            UnequipAllItems();
            return;
        }
        if (EquippedItem == _newItem)                     //Item is already equipped
        {
            if(enableDebugMessages)
                Debug.Log("Aborted item swapping because the new item is already equipped.");
            return;
        }

        //Interrupt auto fire if active
        if (RepeatFire || Charging)
        {
            if (enableDebugMessages)
                Debug.Log("Player [ID: " + photonView.ViewID + "] fire input cancelled due to item switching.");
            // Switching items cancels an ongoing auto or charged fire, both in the animator and on
            // the wand, before the old wand is put away.
            Animator.SetTrigger("Cancel");
            RepeatFire = false;
            Charging = false;
            if(ActiveWandScript)
                ActiveWandScript.EndFireWand(true);
        }

        // Clears all hand references, so only the new item's references are set below.
        UnequipAllItems();

        EquippedItem = _newItem;

        // The build wand is never deactivated. It is shown by enabling its renderer, and no wand
        // or potion reference is set for it.
        if(EquippedItem.tag.ToLower().Contains("builder"))
        {
            EquippedItem.GetComponent<MeshRenderer>().enabled = true;
            return;
        }

        ItemType _itemType = EquippedItem.GetComponent<ItemBase>().itemType;
        EquippedItem.SetActive(true);
        EquippedItem.GetComponent<ItemBase>().SetEquipped(true);

        // Only wands and potions get the ActiveWand or ActivePotion references that HandleWand,
        // HandlePotionInput and the HUD read.
        if (EquippedItem.GetComponent<NewWandScript>())
        {
            ActiveWand = EquippedItem;
            ActiveWandScript = ActiveWand.GetComponent<NewWandScript>();
        }
        else if(EquippedItem.GetComponent<PotionScript>())
        {
            ActivePotion = EquippedItem;
            ActivePotionScript = ActivePotion.GetComponent<PotionScript>();
        }
    }

    public static PlayerBase GetLocalPlayer()
    {
        // Returns the first Player-tagged object whose PhotonView is owned by this client, or
        // null.
        GameObject[] playerBases = GameObject.FindGameObjectsWithTag("Player");
        for (int i = 0; i < playerBases.Length; i++)
        {
            if (playerBases[i].GetPhotonView().IsMine == true)
                return playerBases[i].GetComponent<PlayerBase>();
        }
        return null;
    }

    public static GameObject GetPlayerByID(int _ID)
    {
        GameObject[] playerBases = GameObject.FindGameObjectsWithTag("Player");
        for (int i = 0; i < playerBases.Length; i++)
        {
            // Matches by the owner's ActorNumber, not by view ID.
            if (playerBases[i].GetComponent<PlayerBase>().photonView.Owner.ActorNumber == _ID)
                return playerBases[i];
        }
        return null;
    }

    public static Transform GetNetworkPlayer()
    {
        // Returns null offline. Otherwise it returns the first player not owned by this client,
        // with no preference among several.
        if (PhotonNetwork.IsConnected == false)
            return null;

        GameObject[] playerBases = GameObject.FindGameObjectsWithTag("Player");
        for (int i = 0; i < playerBases.Length; i++)
        {
            PhotonView _photonView = playerBases[i].GetPhotonView();
            if (_photonView && _photonView.IsMine == false)
                return playerBases[i].transform;
        }
        return null;
    }

    public bool IsNetworkPlayer()
    {
        // Offline, every instance counts as local, because the check requires a connection.
        return photonView && (photonView.IsMine == false && PhotonNetwork.IsConnected == true);
    }
    #endregion
    #region Private
    /// <summary>
    /// Sets adjusted mouse movement
    /// </summary>
    /// <returns></returns>
    Vector2 AdjustedMouse()
    {
        // The I, J, K and L keys act as arrow keys for the camera at keySensitivity per frame,
        // added to the mouse deltas.
        float mousePosX = 0;
        float mousePosY = 0;
        //Rotating keys
        if (Input.GetKey(KeyCode.I))
            mousePosY -= 1 * keySensitivity;
        if (Input.GetKey(KeyCode.K))
            mousePosY += 1 * keySensitivity;
        if (Input.GetKey(KeyCode.J))
            mousePosX -= 1 * keySensitivity;
        if (Input.GetKey(KeyCode.L))
            mousePosX += 1 * keySensitivity;
        //Mouse movement
        mousePosY -= Input.GetAxis("Mouse Y");
        mousePosX += Input.GetAxis("Mouse X");
        // The components are swapped so x carries vertical motion (pitch) and y horizontal motion
        // (yaw), as HandleCamPivot adds them to Euler angles. Mouse Y is subtracted, so moving the
        // mouse up lowers the pitch value.
        return new Vector2(mousePosY, mousePosX);
    }

    /// <summary>
    /// Check the raycast's hit and set the drain target to it if there is an energy drain script attached
    /// </summary>
    bool CheckForDrainScript(GameObject _obj)
    {
        // Walks up the hierarchy until an object with MaterialDrainValue is found. A depleted one
        // ends the search with no target, and reaching the root without one also returns false.
        if(_obj.GetComponent<MaterialDrainValue>())
        {
            if(!_obj.GetComponent<MaterialDrainValue>().IsDepleted)
            {
                DrainTarget = _obj;
                return true;
            }
        }
        else if(_obj.transform.parent)
        {
            return CheckForDrainScript(_obj.transform.parent.gameObject);
        }
        DrainTarget = null;
        return false;
    }

    /// <summary>
    /// Calculates the slow percentages of all debuffs applied to player
    /// </summary>
    float CalcSlowPerc()
    {
        if (m_slowEffects == null)
            m_slowEffects = new List<float>();
        if (m_slowEffects.Count == 0)
            return 0;

        float _total = 0;
        foreach (float slow in m_slowEffects)
        {
            // Slows stack on what remains: 0.5 then 0.5 gives 0.5 + 0.5 × 0.5 = 0.75, and the
            // total never exceeds 1.
            _total += (1-_total) * Mathf.Clamp01(slow);
        }
        // Any non-empty list gives at least 0.25, so a single 0.1 slow still slows movement by
        // 0.25.
        return Mathf.Clamp(_total, 0.25f, 1);
    }

    /// <summary>
    /// Resets the player's stats to thier starting values and restores their ref to needed scripts
    /// </summary>
    void InitializePlayer()
    {
        //Set basic bool values
        CanMove = true;
        Sprinting = false;
        InAir = false;
        Defeated = false;
        Jumped = false;
        Drinking = false;
        ManaBurnout = false;
        ManaOnCooldown = false;
        InStorm = false;
        LastAttacker = null;
        m_spectating = false;

        // AudioManager is looked up on the MainCamera-tagged object.
        if(!AudioManager)
            AudioManager = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<AudioManager>();

        // Remote copies keep only the build wand, at index 0, and skip the stat reset and UI
        // lookups. SwitchItem relies on that index.
        if (IsNetworkPlayer() == true)
        {
            Inventory.Clear();
            Inventory.Add(BuildWand);
            return;
        }

        //Reset important numeric values
        Health = 100;
        // Starting at zero mana puts the player into the empty-mana delay on the first fixed step.
        Mana = 0;
        BuildEnergy = 0;
        Speed = baseSpeed;
        m_canDrain = false;
        DrainBeam.SetPosition(0, LeftHand.transform.position);
        DrainBeam.SetPosition(1, LeftHand.transform.position);

        Animator = GetComponent<Animator>();
        CharacterController = GetComponent<CharacterController>();

        //Inventory
        Inventory.Clear();
        BuildEnergies.list.Clear();
        BuildEnergies.list = new List<Energy>();
        // Fills slots 0 to 4 with null so that index 5 exists for the build wand. activeItemNum
        // and m_selectSpots assume exactly six slots.
        while (Inventory.Count < 6)
        {
            Inventory.Add(null);
        }
        Inventory[5] = BuildWand;


        //Find the camera pivot for rotations
        if (CameraPivot == null)
        {
            CameraPivot = GameObject.FindGameObjectWithTag("Camera Pivot").transform;
            // The item display is linked to this player only when the pivot had to be found here.
            if (ItemDisplays.itemDisplay)
                ItemDisplays.itemDisplay.playerBase = this;
        }

        // UI references left empty in the inspector are found by tag. Each lookup assumes the
        // tagged object exists in the scene.
        if (PauseAndQuit == null)
        {
            PauseAndQuit = GameObject.FindGameObjectWithTag("Pause Menu").GetComponent<PauseAndQuit>();
        }
        if (SelectionBorder == null)
        {
            SelectionBorder = GameObject.FindGameObjectWithTag("Selection Border").GetComponent<RectTransform>();
        }
        if (HealthBar == null)
        {
            HealthBar = GameObject.FindGameObjectWithTag("Health Bar").GetComponent<RectTransform>();
        }
        if (ManaBar == null)
        {
            ManaBar = GameObject.FindGameObjectWithTag("Mana Bar").GetComponent<RectTransform>();
        }
        if (ChargeBar == null)
        {
            ChargeBar = GameObject.FindGameObjectWithTag("Charge Bar").GetComponent<RectTransform>();
        }
        if(EnergyBar == null)
        {
            EnergyBar = GameObject.FindGameObjectWithTag("Energy Bar").GetComponent<RectTransform>();
        }
        if (HealthText == null)
        {
            HealthText = GameObject.FindGameObjectWithTag("Health Text").GetComponent<Text>();
        }
        if (ManaText == null)
        {
            ManaText = GameObject.FindGameObjectWithTag("Mana Text").GetComponent<Text>();
        }
        if (EnergyText == null)
        {
            EnergyText = GameObject.FindGameObjectWithTag("Energy Text").GetComponent<Text>();
        }
        if(ItemUI == null)
        {
            ItemUI = GameObject.FindGameObjectWithTag("Item UI").GetComponent<ItemUI>();
        }
        if(HitMarker == null)
        {
            HitMarker = GameObject.FindGameObjectWithTag("HitMarker").GetComponent<HitMarker>();
        }

        //Find UIs
        if (CanvasHandler == null)
        {
            GameObject _manager = GameObject.FindGameObjectWithTag("Game Manager");
            // Without a Game Manager object, CanvasHandler, RoundOverDisplay and DefeatCounter
            // stay null.
            if (!_manager)
                return;
            CanvasHandler = _manager.GetComponent<CanvasHandler>();
            if (RoundOverDisplay == null)
            {
                RoundOverDisplay = _manager.GetComponent<RoundOverDisplay>();
                // The spectator controller is taken from the same object as RoundOverDisplay.
                SpectatorController = RoundOverDisplay.gameObject.GetComponent<SpectatorController>();
            }
            if (DefeatCounter == null)
            {
                DefeatCounter = _manager.GetComponent<DefeatedCounterDisplay>();
            }
        }
    }

    void ResetInputsAndAnims()
    {
        // Zeroes the blend values, the potion layer and the cast state, so a frozen player does
        // not keep animating movement or casting.
        Animator.SetFloat("xDir", 0);
        Animator.SetFloat("yDir", 0);
        Animator.SetLayerWeight(3, 0);
        UpdateCastAnims(false, false, false);

        // Same ground and fall handling as HandleMovementInput but without jumping, so a frozen
        // player still falls and lands.
        if (Physics.Raycast(transform.position, Vector3.down, CharacterController.bounds.extents.y))
        {
            if (!CharacterController.isGrounded)
                m_moveDirection.y -= gravity * Time.deltaTime;
            else
            {
                if (InAir)
                {
                    InAir = false;
                    Animator.SetTrigger("Land");

                    m_moveDirection.y = 0;
                    Jumped = false;
                    m_jumpOffset = 0;
                }
            }
        }
        else // Character is in the air, set loop to fall one anim frame later
        {
            if (!Jumped && m_jumpOffset > 1)
            {
                Animator.SetTrigger("Fall");
                InAir = true;
                Jumped = true;
            }
            m_jumpOffset++;
            m_moveDirection.y -= gravity * Time.deltaTime;
        }
        m_upwardVelocity = transform.up * m_moveDirection.y;

        // Horizontal movement is discarded and only the vertical component is applied.
        m_moveDirection = new Vector3(0, m_moveDirection.y, 0);
        CharacterController.Move(m_upwardVelocity * Time.deltaTime);
    }

    public void StopDrain()
    {
        // Only the owner, or an offline instance, may end a drain.
        if (photonView && PhotonNetwork.IsConnected && photonView.IsMine == false)
            return;

        // The target is told to finalize before the references are cleared. HandleEnergy then runs
        // straight away so the HUD shows the new total.
        if(DrainTarget)
        DrainTarget.GetComponent<MaterialDrainValue>().FinalizeEnergyDrain(this);
        m_canDrain = false;
        drainSpeed = 0;
        DrainTarget = null;
        DrainedTarget = null;
        HandleEnergy();
        // Fades the drain animation layer out over about a third of a second.
        StartCoroutine(DrainBeGone());
    }

    void UpdateNetworkEquipped()
    {
        // Sends nothing offline.
        if (!photonView || !PhotonNetwork.IsConnected)
            return;

        //Equipped weapon & which equipper
        //Locally

        if (Inventory[activeItemNum] && Inventory[activeItemNum].GetPhotonView())
        {
            // The RPC carries the player's view ID and an item code. The code is the item's view
            // ID when the slot holds a networked item, -2 for the build wand slot when that object
            // has no PhotonView, and -1 for an empty slot. A regular slot holding an item without
            // a PhotonView sends nothing. AllViaServer also delivers the RPC back to the sender.
            PhotonDebugger.IncrementNumberOfMessages("switch");
            photonView.RPC("SwitchItem", RpcTarget.AllViaServer, photonView.ViewID, Inventory[activeItemNum].GetPhotonView().ViewID);
        }
        else if (activeItemNum == 5)
        {
            PhotonDebugger.IncrementNumberOfMessages("switch");
            photonView.RPC("SwitchItem", RpcTarget.AllViaServer, photonView.ViewID, -2);
        }
        else if (Inventory[activeItemNum] == null)
        {
            PhotonDebugger.IncrementNumberOfMessages("switch");
            photonView.RPC("SwitchItem", RpcTarget.AllViaServer, photonView.ViewID, -1);
        }
    }

    void UnequipAllItems()
    {
        if (ActiveWand)
        {
            ActiveWand.SetActive(false);
            ActiveWand = null;
        }
        if(ActiveWandScript)
        {
            ActiveWandScript = null;
        }
        if (ActivePotion)
        {
            ActivePotion.SetActive(false);
            ActivePotion = null;
        }
        if(ActivePotionScript)
        {
            ActivePotionScript = null;
        }
        if (EquippedItem)
        {
            // Builder-tagged items are hidden through their renderer and the method returns there,
            // leaving m_canDrain as it was. Other items are marked unequipped and deactivated.
            if (EquippedItem.tag.ToLower().Contains("builder"))
            {
                EquippedItem.GetComponent<MeshRenderer>().enabled = false;
                EquippedItem = null;
                return;
            }
            if (EquippedItem.GetComponent<ItemBase>())
                EquippedItem.GetComponent<ItemBase>().SetEquipped(false);
            EquippedItem.SetActive(false);
            EquippedItem = null;
        }
        // Clearing m_canDrain lets HandleInputs collapse the drain beam after a switch.
        m_canDrain = false;
    }

    void NullActiveItems(ItemType _type)
    {
        // Hides and clears only the hand reference matching the type. Scripts and EquippedItem are
        // left untouched.
        switch (_type)
        {
            case ItemType.Wand:
                if (ActiveWand)
                {
                    ActiveWand.SetActive(false);
                    ActiveWand = null;
                }
                break;
            case ItemType.Potion:
                if (ActivePotion)
                {
                    ActivePotion.SetActive(false);
                    ActivePotion = null;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Updates the animator's layer set to control shoot anims
    /// </summary>
    void UpdateCastAnims(bool _auto, bool _charge, bool _trigger)
    {
        // RepeatFire and Charging double as the state HandleMana reads, so clearing them also lets
        // mana regenerate again.
        RepeatFire = _auto;
        Charging = _charge;

        Animator.SetBool("Auto", _auto);
        Animator.SetBool("Charged", _charge);

         // The LeftClick trigger fires only when a cast starts.
         if(_trigger)
            Animator.SetTrigger("LeftClick");
    }

    void PlayFootStepSound()
    {
        // Plays the "footsteps" clip at the player's position through AudioManager.
        AudioManager.PlaySound("footsteps", transform.position);
    }

    void UpdateHUDValues()
    {
        float _chargeWidth = 0;
        //Health
        if (HealthBar)
        {
            // Bars scale linearly: 2.5 width units per point of health, mana or charge (100 gives
            // 250) and 0.29 per point of energy (500 gives 145).
            HealthBar.sizeDelta = new Vector2(2.5f * Health, HealthBar.sizeDelta.y);
            // Health text rounds up, so 0.4 health still shows 1, and anything at or below zero
            // shows 0. Mana and energy are rounded to the nearest whole number.
            string _healthVal = (Health <= 0) ? "0" : Mathf.CeilToInt(Health).ToString();
            HealthText.text = _healthVal + " / 100";
        }
        //Mana
        if (ManaBar)
        {
            ManaBar.sizeDelta = new Vector2(2.5f * Mana, ManaBar.sizeDelta.y);
            string _manaVal = (Mana <= 0) ? "0" : Mathf.RoundToInt(Mana).ToString();
            ManaText.text = _manaVal + " / 100";
        }
        //Charge
        if (ChargeBar)
        {
            // The charge width follows the wand's charged mana and is capped at 250.
            _chargeWidth = (ActiveWand != null && ActiveWandScript)? 2.5f * ActiveWandScript.ManaCharged: 0;
            _chargeWidth = Mathf.Clamp(_chargeWidth, 0, 250);
            ChargeBar.sizeDelta = new Vector2(_chargeWidth, ChargeBar.sizeDelta.y);
        }
        //Energy
        if (EnergyBar)
        {
            EnergyBar.sizeDelta = new Vector2(0.29f * BuildEnergy, EnergyBar.sizeDelta.y);
            string _energyVal = (BuildEnergy <= 0) ? "0" : Mathf.RoundToInt(BuildEnergy).ToString();
            EnergyText.text = _energyVal + " / 500";
        }
    }

    //Update health
    public void DoDamage(float _damage, PlayerBase _attacker = null)
    {
        // Damage is ignored in scenes whose names contain tutorial or launcher, and after the
        // round ends.
        if (SceneManager.GetActiveScene().name.ToLower().Contains("tutorial")
            || SceneManager.GetActiveScene().name.ToLower().Contains("launcher"))
        {
            return;
        }

        if (RoundOverDisplay && RoundOverDisplay.IsRoundOver())
            return;

        // LastAttacker keeps the previous attacker when this hit has none.
        if (_attacker)
            LastAttacker = _attacker;

        
        // Rounded up after subtracting: 100 - 12.3 = 87.7 becomes 88, so health never holds a
        // fraction.
        Health = Mathf.Ceil(Health - _damage);

        //Kill when health is depleted
        if (Health <= 0)
        {
            Health = 0;

            // Only the owner announces the defeat, and only once, sending the attacker's view ID
            // or -1. HandleDefeat then runs locally in every case.
            if(photonView.IsMine && PhotonNetwork.IsConnected && !Defeated)
            {
                photonView.RPC("PlayerDefeated", RpcTarget.AllViaServer,
                    photonView.ViewID, (_attacker) ? _attacker.photonView.ViewID : -1);
            }

            HandleDefeat();
        }
    }

    /// <summary>
    /// Adds a player attribute with a specific slow effect
    /// </summary>
    public void AddSlow(float _perc, float _duration = 0)
    {
        // Non-positive values are ignored, and values above 1 are stored as 1.
        if (_perc <= 0)
            return;
        m_slowEffects.Add(Mathf.Clamp01(_perc));

        // With a duration, the slow removes itself after that many seconds. Without one, it stays
        // until RemoveSlow is called.
        if (_duration > 0)
            RemoveSlowAfterDelay(_perc, _duration);
    }

    async void RemoveSlowAfterDelay(float _perc, float _delay)
    {
        // Seconds are converted to milliseconds and truncated; for example, 2.5 becomes 2500.
        await Task.Delay((int)(_delay*1000));
        RemoveSlow(_perc);
    }

    /// <summary>
    /// Removes the effect of a slow based on the slow percentage value
    /// </summary>
    public void RemoveSlow(float _perc)
    {
        // Removes a single matching entry, so two equal slows from different sources are
        // interchangeable.
        if (m_slowEffects.Contains(_perc))
            m_slowEffects.Remove(_perc);   
    }

    public void ExpendMana(float _manaLost)
    {
        if(enableDebugMessages)
            Debug.Log(_manaLost.ToString() + " mana expended with a remaining value of " + 
                ((Mana - _manaLost > 0) ? (Mana - _manaLost).ToString() : "0") + " mana remaining.");

        // A cost equal to or above the remaining mana empties it and starts the full exhausted
        // delay instead of subtracting.
        if (_manaLost >= Mana)
        {
            StartCoroutine(ManaEmpty());
            return;
        }
        Mana -= _manaLost;
        // Every spend pauses regeneration for a quarter second.
        StartCoroutine(DelayMana());
    }

    private void DropAllItems()
    {
        // Stops before the last index, so the build wand in slot 5 is never dropped. Every other
        // item is thrown with a force of 500.
        for (int i = 0; i < Inventory.Count - 1; i++)
        {
            if (Inventory[i])
            {
                DropItem(Inventory[i], 500);
            }
        }
    }

    public void DropItem(GameObject _item, float _forceMagnitude = 0, Vector3 _direction = new Vector3())
    {
        //Check if building to handle exit of build mode
        if(EquippedItem == BuildWand)
        {
            Debug.Log("Building is not off");
            // Dropping while the build wand is held first returns to the last regular slot and
            // broadcasts that switch.
            m_building = false;
            activeItemNum = m_lastItemNum;
            SetActiveItem(Inventory[activeItemNum]);
            UpdateNetworkEquipped();
        }


        // Clears the hand references to the dropped item. Objects without ItemBase are simply
        // destroyed.
        if (ActiveWand == _item)
            ActiveWand = null;
        if (ActivePotion == _item)
            ActivePotion = null;
        ItemBase _script = _item.GetComponent<ItemBase>();
        //Can't find item script?
        if(!_script)
        {
            Destroy(_item);
            return;
        }

        //Drop event called before removal
        _script.HandleDrop();

        // The slot is found by reference; an item not in the inventory gives -1.
        int _slot = Inventory.IndexOf(_item);
        if (_slot >= 0)
            Inventory[_slot] = null;
        // EquippedItem is cleared whatever item was dropped.
        EquippedItem = null;
        NewWandScript _wand = _item.GetComponent<NewWandScript>();
        PotionScript _pot = _item.GetComponent<PotionScript>();


        //Locally
        if (IsNetworkPlayer())
        {
            // On remote copies, null slots are removed entirely rather than kept as empty
            // placeholders.
            Inventory.RemoveAll(_slotItem => _slotItem == null);
            return;
        }
        PhotonView _itemView = _item.GetComponent<PhotonView>();
        if (_itemView)
        {
            if (_forceMagnitude > 0)
            {
                // A zero direction is replaced by a random horizontal direction rotated around the
                // y axis.
                if (_direction == Vector3.zero)
                    _direction = Quaternion.Euler(0, Random.Range(0, 360), 0) * Vector3.forward;
                //Add force if force>0
                if (_wand)
                    _wand.AddForceToItem(_forceMagnitude, _direction);
                if (_pot)
                    _pot.AddForceToItem(_forceMagnitude, _direction);
            }

            // Other clients are told through the item's own view. Stackable items send their stack
            // count with no force; other items send the force and direction.
            if(PhotonNetwork.IsConnected && photonView.Owner != null)
            {
                if (!_script.canStack)
                {
                    PhotonDebugger.IncrementNumberOfMessages("drop item");
                    _itemView.RPC("DropItem",
                        RpcTarget.Others, photonView.Owner.ActorNumber,
                        _itemView.ViewID, _forceMagnitude, _direction);
                }
                else
                {
                    PhotonDebugger.IncrementNumberOfMessages("drop item stack");
                    _itemView.RPC("DropItemStack",
                        RpcTarget.Others, photonView.Owner.ActorNumber,
                        _itemView.ViewID, 0.0f, Vector3.zero, _script.stackNumber);
                }
            }
        }

        // Updates the inventory display for the freed slot.
        ItemDisplays.itemDisplay.RemoveItem(_slot);
    }

    #endregion
    #endregion

    #region IEnumerators
    IEnumerator DrainBeGone()
    {
        float _t = 0, _perc = 1;
        // Fades layer 2 from 1 to 0 over about 0.33 seconds (t grows by three times deltaTime per
        // frame). It stops early if a new drain starts.
        while (_t < 1 && m_canDrain == false)
        {
            _t += Time.deltaTime * 3;
            _perc = Mathf.Lerp(1, 0, _t);
            Animator.SetLayerWeight(2, _perc);
            yield return null;
        }
    }

    IEnumerator ManaEmpty()
    {
        if (enableDebugMessages)
            Debug.Log("Mana is empty and will be reset.");
        // Mana is held at exactly zero, and ManaOnCooldown keeps HandleMana from restarting this
        // coroutine on every fixed step.
        Mana = 0;
        ManaOnCooldown = true;
        yield return new WaitForSecondsRealtime(ManaExhaustedDelay);
        // A tiny positive value takes HandleMana out of its empty branch, so regeneration resumes
        // after the short DelayMana pause.
        Mana = 0.01f;
        StartCoroutine(DelayMana());
    }

    IEnumerator DelayMana()
    {
        // Blocks regeneration for a quarter second of scaled time.
        ManaOnCooldown = true;
        yield return new WaitForSeconds(0.25f);
        ManaOnCooldown = false;
    }

    IEnumerator WaitAfterFire()
    {
        if (enableDebugMessages)
            Debug.Log("Player [ID: " + photonView.ViewID + "] is waiting to enable fire again.");
        // Half a second after release, a new fire may start.
        yield return new WaitForSeconds(0.5f);
        if (enableDebugMessages)
            Debug.Log("Player [ID: " + photonView.ViewID + "] is can fire again.");
        m_canStartFire = true;
    }

    IEnumerator DrinkPotion()
    {
        // Healing is applied one second after the drink starts.
        yield return new WaitForSeconds(1.0f);
        HandleDrankPotion();
    }

    IEnumerator SwitchToSpectatorMode()
    {
        // Falling out of bounds skips the three-second wait.
        if (!OutOfBounds)
            yield return new WaitForSeconds(3);

        if (RoundOverDisplay && !RoundOverDisplay.IsRoundOver())
        {
            Transform _spectatorTarget;
            SpectatorController _spectatorController = RoundOverDisplay.gameObject.GetComponent<SpectatorController>();

            // The last attacker is spectated; without one, any player owned by another client is
            // used.
            if (!LastAttacker)
                _spectatorTarget = GetNetworkPlayer();
            else _spectatorTarget = LastAttacker.transform;

            // With nobody to watch, the player object is destroyed at once.
            if(!_spectatorTarget)
            {
                if (PhotonNetwork.IsConnected)
                    PhotonNetwork.Destroy(photonView);
                else Destroy(gameObject);
                yield break;
            }

            _spectatorController.SpectatePlayer(_spectatorTarget);
            if (CanvasHandler)
            {
                CanvasHandler.SetCanvasAsActive(global::CanvasHandler.CanvasType.Spectator);
            } else
            {
                Debug.Log("No Canvas Handler Set");
            }
        }
        // After the spectator switch, the defeated player's own object is removed, through Photon
        // when connected.
        if (PhotonNetwork.IsConnected)
            PhotonNetwork.Destroy(photonView);
        else Destroy(gameObject);
    }
    #endregion

    #region PunRPCs

    [PunRPC]
    public void SwitchItem(int playerID, int itemID)
    {
        // The RPC reaches every copy of the sender's view, and this ID check limits it to the
        // intended player.
        if (photonView.ViewID != playerID)
            return;

        if(itemID == -1)
        {
            UnequipAllItems();
            return;
        }
        else if(itemID == -2)
        {
            // Build wand code: the owner's inventory keeps the wand last (slot 5), while remote
            // copies keep it at index 0.
            if (photonView.IsMine)
                SetActiveItem(Inventory[Inventory.Count - 1]);
            else SetActiveItem(Inventory[0]);
            return;
        }

        // Any other code is matched against the view IDs of items in this copy's inventory. No
        // match leaves the hands unchanged.
        foreach (GameObject _item in Inventory)
        {
            if (_item && _item.GetPhotonView())//Find the correct item to switch to & set it as active
            {
                if (_item.GetPhotonView().ViewID == itemID)
                {
                    SetActiveItem(_item);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Method for custom RPCs regarding projectile effects during a hit
    /// </summary>
    [PunRPC]
    public void ProjectileHit(int _victimViewID, int _ownerViewID, float _damage)
    {
        // Copies not owned here forward the call to the local player's instance, so hit markers
        // and damage are handled there, and then continue.
        if (!photonView.IsMine)
        {
            PlayerBase localBase = GetLocalPlayer();
            if (localBase)
                localBase.ProjectileHit(_victimViewID, _ownerViewID, _damage);
        }
        Debug.Log("Got a hit!");
        // The shooter sees a hit marker when the owner view is their own.
        if (_ownerViewID == photonView.ViewID)
            HitMarker.PlayHitmarker();

        PlayerBase _attacker = null;
        // Finds the shooting player by view ID. It stays null if no such player object exists.
        GameObject[] playerBases = GameObject.FindGameObjectsWithTag("Player");
        for (int i = 0; i < playerBases.Length; i++)
        {
            if (playerBases[i].GetPhotonView().ViewID == _ownerViewID)
                _attacker = playerBases[i].GetComponent<PlayerBase>();
        }
        // Damage is applied only on the victim's own client, which then announces any defeat.
        if (_victimViewID == photonView.ViewID && photonView.IsMine)
        {
            DoDamage(_damage, _attacker);
        }
    }

    [PunRPC]
    public void PlayerDefeated(int _VictimID, int _OwnerViewID)
    {
        // Forwards to the local player's instance in the same way as ProjectileHit.
        if(!photonView.IsMine)
        {
            PlayerBase localBase = GetLocalPlayer();
            if (localBase)
                localBase.PlayerDefeated(_VictimID, _OwnerViewID);
        }

        // The killer's own client increments its defeated-players counter.
        if(photonView.IsMine && _OwnerViewID == photonView.ViewID)
        {
            DefeatCounter.SetDefeatedPlayersCount(DefeatCounter.GetDefeatedPlayersCount() + 1);
        }
    }

    #endregion
}
