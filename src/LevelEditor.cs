/*
 * Prepares a level hierarchy when it loads, in the editor as well as in play. Awake walks every
 * descendant of this object. On a WebGL player it strips ParticleSystem components and turns GPU
 * instancing off on all renderers' shared materials; on any other platform it turns instancing on.
 * In both cases it then destroys each object carrying a WandScript. Start hides the dummy player
 * if one is set, the remaining fields hold Inspector toggles and settings, and RandomNames builds
 * level names from one adjective and one noun.
 */
using UnityEngine.SceneManagement;
using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using System;
using UnityEngine.UI;
using Photon.Pun;


/// <summary>
/// Because of ExecuteInEditMode, Awake and Start also run when the scene loads in the editor, where
/// Application.platform reports an editor value, so the instancing-on branch is taken there.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(LootRandomizer))]
public class LevelEditor : MonoBehaviour
{

    #region Variables
    /// <summary>
    /// Read-only in the Inspector; Start deactivates it whenever it is assigned.
    /// </summary>
    [ReadOnly]
    public GameObject dummyPlayer;

    #region Terrain

    /// <summary>
    /// Supplies the Main Terrain for Level.
    /// </summary>
    [ReadOnly] public Terrain TerrainMain;

    // Represents whether there is an error with too many players associated with a level.
    [HideInInspector] public bool levelError = false;

    #endregion
    #region Toggles
    [BoolToButton("")] public bool emptyBool6;
    // Toggle the prefab save
    [BoolToButton("savePrefab")] public bool savePrefab;

    // Empty line to pad the Editor. Do not remove.
    [BoolToButton("")] public bool emptyBool;

    [BoolToButton("startTicker")] public bool startTicker;

    [BoolToButton("")] public bool emptyBool5;

    [SerializeField] private bool m_forceStop;
    [SerializeField] [ReadOnly] private int m_tickersActive;
    private bool m_awaitingAutosaveTick;
    private bool m_initialSave;
    #endregion
    #region Terrain
    [BoolToButton("")] public bool emptyBool7;
    [BoolToButton("updateWalkableTerrain")] public bool updateWalkableTerrain;

    [BoolToButton("")] public bool emptyBool3;
    [BoolToButton("hideTerrainDebug")] public bool hideTerrainDebug;
    [BoolToButton("")] public bool emptyBool4;

    [SerializeField] private DebugShape displayShape;
    [SerializeField] private bool showLevelGround;
    [SerializeField] private bool showSteepSlopes;
    [SerializeField] private bool showUnwalkable;
    [Header("Other Editor Options")]
    [SerializeField] private bool ShowLevelBounds;
    [SerializeField] private bool dontForceHierarchy;
    #endregion
    #region Debug Channel
    [Header("Debug")]
    [SerializeField] private DebugChannelSO m_debugChannel;
    #endregion
    #region Private
    private bool m_allowNameEnforcement = false;
    [Header("Level Prefab Components")]
    [SerializeField] [ReadOnly] private string m_myLevelName = "";
    #endregion
    #region Lists
    [HideInInspector] public List<Transform> objs;
    [HideInInspector] public List<Component> coreComponents;
    #endregion
    #region Autosave
    [Header("Autosave Settings")]
    [Tooltip("The number of seconds remaining until the next autosave.")]
    [ReadOnly] public string TimeRemaining = "Autosave Disabled";
    [Tooltip("The number of seconds between autosave prompts. Setting this value to Zero will disable the autosave function.")]
    [Range(0, 600)] [SerializeField] public int AutosaveInterval = 100;
    private int m_autosaveTime = 1000;
    #endregion
    #endregion

    #region Slope Display Class
    // Structure stores the normals of the terrain.
    private TerrainNormal[] m_hitResults = new TerrainNormal[0];

    // Structure that represents terrain normals in ray cast objects.
    public struct TerrainNormal
    {
        private Vector3 position;
        private Vector3 normal;

        public Vector3 Position { get { return position; } }
        public Vector3 Normal { get { return normal; } }

        /// <summary>
        /// Copies the hit point and normal by value at construction; the properties expose them
        /// read-only, so a stored sample cannot be changed afterwards.
        /// </summary>
        public TerrainNormal(RaycastHit _hit)
        {
            position = _hit.point;
            normal = _hit.normal;
        }
    }
    #endregion

    #region Slope Display Variables
    [Header("Slope Display Options")]
    [SerializeField]
    [Range(2, 5)]
    private float m_checkDistance = 5.0f;
    #endregion

    [HideInInspector]
    public bool holdUpdate = true;
    // Enum representing a particular type of slope shape.
    private enum DebugShape
    {
        Ray,
        Sphere,
    }

    void Awake()
    {
        if (Application.platform == RuntimePlatform.WebGLPlayer)
        {
            SearchAndDestroyParticles(transform);

            // sharedMaterials are the material assets themselves, so this setting also reaches any
            // other renderer in the project that uses the same materials.
            ToggleAllGPUInstancing(transform, false);
        }
        else
            ToggleAllGPUInstancing(transform, true);

        SearchAndDestroyOldWands(transform);
    }

    private void Start()
    {
        // Unity's object-to-bool test is false both for an unassigned field and for a destroyed
        // object, so either case skips the call.
        if (dummyPlayer)
        {
            dummyPlayer.SetActive(false);
        }
    }

    /// <summary>
    /// Recurses depth-first through every descendant, removing only the ParticleSystem component
    /// and leaving the object and its other components in place.
    /// </summary>
    private void SearchAndDestroyParticles(Transform parent)
    {
        foreach (Transform child in parent)
        {
            if (child.GetComponent<ParticleSystem>())
            {
                GameObject.Destroy(child.GetComponent<ParticleSystem>());
            }

            SearchAndDestroyParticles(child);
        }
    }

    private void ToggleAllGPUInstancing(Transform parent, bool _state)
    {
        foreach (Transform child in parent)
        {
            if (child.GetComponent<Renderer>())
            {
                if (child.GetComponent<Renderer>().sharedMaterials.Length > 0)
                {
                    foreach (Material mat in child.GetComponent<Renderer>().sharedMaterials)
                    {
                        // Renderer material arrays can contain empty slots, so nulls are skipped
                        // rather than dereferenced.
                        if (mat != null)
                        {
                            mat.enableInstancing = _state;
                        }
                    }
                }
            }

            // Recursion happens for every child, whether or not it had a renderer.
            ToggleAllGPUInstancing(child, _state);
        }

    }

    private void SearchAndDestroyOldWands(Transform parent)
    {
        foreach (Transform child in parent)
        {
            // Destroy is deferred to the end of the frame, so the loop over the parent's children
            // is not disturbed by the removal.
            if (child.GetComponent<WandScript>())
            {
                Destroy(child.gameObject);
            }
            else
            {
                // Only children without a WandScript are searched further; a destroyed wand's
                // subtree goes with it.
                SearchAndDestroyOldWands(child);
            }
        }
    }
}

/// <summary>
/// Generate random names for the levels.
/// </summary>
public class RandomNames
{
    // Lists of names for levels
    List<string> randomAdj = new List<string>();
    /// <summary>
    /// These field initializers are replaced by the lists built in the constructor.
    /// </summary>
    List<string> randomNoun = new List<string>();

    /// <summary>
    /// Output a random name.
    /// </summary>
    public string RandomName
    {
        get
        {
            // Random.Range with int arguments excludes the upper bound, so with 37 adjectives the
            // index runs 0–36; each call picks afresh, so the same name can come back twice.
            return randomAdj[UnityEngine.Random.Range(0, randomAdj.Count)] + " "
                    + randomNoun[UnityEngine.Random.Range(0, randomNoun.Count)];
        }
    }

    /// <summary>
    /// Constructor for the default values.
    /// </summary>
    public RandomNames()
    {
        #region RandomNames Class Constructor
        //Create the lists that will be used for the random names
        randomAdj = new List<string>
        {
            "Bold",
            "Dangerous",
            "Wild",
            "Nature",
            "Overgrown",
            "Overrun",
            "Desolate",
            "Desert",
            "Arid",
            "Forgotten",
            "Secret",
            "Unknown",
            "Long-Lost",
            "Fiery",
            "Molten",
            "Melted",
            "Burning",
            "Sunshine",
            "Bright",
            "Luminous",
            "Frozen",
            "Icy",
            "Frigid",
            "Sub-Zero",
            "Aquatic",
            "Artificial",
            "Mechanical",
            "Steam-Powered",
            "Mystic",
            "Magical",
            "Narrow",
            "Wide",
            "Vast",
            "Expansive",
            "Sparkly",
            "Shining",
            "Fantastical"
        };

        // Both lists are filled here, so the indexing in RandomName never meets an empty list.
        randomNoun = new List<string>
        {
            "Arena",
            "Field",
            "Park",
            "Ring",
            "Rink",
            "Square",
            "Stadium",
            "Theatre",
            "Bowl",
            "Circus",
            "Coliseum",
            "Grounds",
            "Pit",
            "Platform",
            "Realm",
            "Sector",
            "Battlefield",
            "Battleground",
            "Territory",
            "Domain",
            "Range",
            "Realm",
            "Lake",
            "River",
            "Stream",
            "Valley",
            "Hollow",
            "Basin",
            "Pass",
            "Rift",
            "Walkway",
            "Mountain",
            "Hill",
            "Gnoll",
            "Cliffs",
            "Precipice",
            "Ridge",
            "Oasis",
            "Castle",
            "Fortress",
            "Village"
        };
        #endregion
    }
}
