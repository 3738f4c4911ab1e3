/*
 * Builds the shared island for a match and relays loot-chest RPCs. One integer seed drives Unity's
 * Random. SendRandomSeed stores it as a room property and tells the other clients, by buffered
 * RPC, to read it. Offline play instead falls back to a local clock seed after a short wait. Once
 * seeded, nine distinct level prefabs are drawn, laid out on a 3×3 grid and retagged, and then the
 * grid handler starts. The seed stays in a static field so other code can put Random back to it
 * later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;

public class GameGenerator : MonoBehaviour
{
    /// <summary>
    /// Asset lists the island and players are built from; CheckForAssets may append testLevels
    /// entries to its levels list.
    /// </summary>
    [SerializeField] public Generator generator;
    public bool generateLevels = true;
    /// <summary>
    /// Nine world positions built by GenerateLevel; tile i is placed at levelLocations[i].
    /// </summary>
    List<Vector3> levelLocations;
    /// <summary>
    /// Starts as every index into generator.levels; after GenerateLevel it holds only the indexes
    /// that were not drawn.
    /// </summary>
    public List<int> levels;
    public List<GameObject> potions;
    /// <summary>
    /// Counts GenerateSeed calls; it is static, so calls from every instance add to the same total.
    /// </summary>
    public static int seedCalls = 0;

    /// <summary>
    /// Last seed used to initialise Random; it is static, so it outlives this object across scene
    /// loads and the static helpers below can read it.
    /// </summary>
    private static int oldSeed;
    private static int hostSeed;
    
    /// <summary>
    /// Filled lazily from objects tagged LootChest the first time a chest RPC arrives while the
    /// list is empty.
    /// </summary>
    private List<LootChestScript> lootChests;
    private LootChestScript[] arrayOfLoot;

    private PhotonView view;
    /// <summary>
    /// Set by the first GetRoomSeed call and never cleared on this instance.
    /// </summary>
    private bool m_roomSeedRead;

    public GridHandler gridHandler;

    /// <summary>
    /// Set only by the ForcePlayerDrop RPC in this class.
    /// </summary>
    public bool startMatchForced;
    
    private void Awake()
    {
        view = GetComponent<PhotonView>();
        lootChests = new List<LootChestScript>();

        // If any asset list is too short, nothing is seeded or generated and the grid handler is
        // never started.
        if (CheckForAssets())
        {
            // A local clock seed, kept as the fallback for offline play.
            oldSeed = GenerateSeed();

            if (view && PhotonNetwork.IsConnected)
            {
                // Launcher scenes have no island to build, so they skip seeding here.
                if (SceneManager.GetActiveScene().name != "Launcher" && SceneManager.GetActiveScene().name != "Esports Launcher")
                {
                    GetRoomSeed();
                }
            }
            else if(!PhotonNetwork.IsConnected)
            {
                if (SceneManager.GetActiveScene().name != "Launcher" && SceneManager.GetActiveScene().name != "Esports Launcher")
                {
                    // Not yet connected: give the connection a moment before deciding between the
                    // room seed and the local one.
                    StartCoroutine(WaitForRoomSeed());
                }
            }
        }
    }

    IEnumerator WaitForRoomSeed()
    {
        // Checks the connection only once, after 0.2 s. If it is still offline, the island is
        // seeded from the local seed with an empty host name.
        if (!PhotonNetwork.IsConnected)
        {
            yield return new WaitForSeconds(0.2f);

            if (PhotonNetwork.IsConnected)
            {
                GetRoomSeed();
            }
            else SetRandomSeed(oldSeed, "");
        }

        yield return null;
    }

    public void SendRandomSeed(int randomSeed)
    {
        string hostName = PersistentData.localPlayerData.username;
        if (hostName != "")
        {
            Debug.Log("Host is " + hostName + "!");
        }

        PhotonDebugger.IncrementNumberOfMessages("seed");
        // Stored so that GetOldRandomSeed and SetRandomToOldSeed on the host return this seed.
        oldSeed = randomSeed;
        
        Hashtable roomSeed = new Hashtable()
        {
            {"room_seed", randomSeed},
        };

        PhotonNetwork.CurrentRoom.SetCustomProperties(roomSeed);
        
        // The room's copy of the seed arrives only when the server confirms it, so the host uses
        // its own.
        SetRandomSeed(randomSeed, hostName);

        if (!view) view = GetComponent<PhotonView>();
        // The RPC carries no seed; each receiver reads room_seed from the room properties. Because
        // it is buffered, players who join later also run it when they arrive.
        view.RPC("GetRoomSeed", RpcTarget.OthersBuffered);
    }

    [PunRPC]
    void GetRoomSeed()
    {
        // A client that joins after the host sent the seed reads it in Awake and again from the
        // buffered RPC; the island is generated once.
        if (m_roomSeedRead) return;
        m_roomSeedRead = true;
        // Expects room_seed to have been written by SendRandomSeed; it holds a boxed int.
        PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue("room_seed", out object seed);
        oldSeed = (int) seed;
        // Random is seeded before generation starts, so the level draws follow from the shared
        // seed.
        Random.InitState((int)seed);
        
        BeginGeneratingLevels();
    }

    [PunRPC]
    void SetRandomSeed(int randomSeed, string hostName)
    {
        // Also reached offline from WaitForRoomSeed; the host name is not used in seeding.
        oldSeed = randomSeed;

        Random.InitState(randomSeed);
        
        BeginGeneratingLevels();
    }

    /// <summary>
    /// Returns the seed from the last seeding, so other code can rebuild the same random sequence.
    /// </summary>
    public static int GetOldRandomSeed()
    {
        return oldSeed;
    }

    public static void SetRandomToOldSeed()
    {
        // Restarts Random from the shared seed, so draws made after this call repeat the sequence
        // that began at that seed.
        Random.InitState(oldSeed);
    }

    public int GenerateSeed()
    {
        int miliseconds = DateTime.Now.Millisecond;
        int seconds = DateTime.Now.Second;
        int minutes = DateTime.Now.Minute;

        // Packs the clock into digits mmssffff. For example, 12 min, 34 s and 567 ms give "12" +
        // "34" + "0567", which parses as 12340567; the largest value, 59590999, fits in an int.
        string timestamp = minutes.ToString("00") + seconds.ToString("00") + miliseconds.ToString("0000");
        // Counts the call even though the value is only returned.
        seedCalls++;
        return int.Parse(timestamp);
    }

    void GenerateLevel()
    {
        levelLocations = new List<Vector3>();
        // x runs in the outer loop, so index 0 is (-400,0,-400), index 1 is (-400,0,0), index 4 is
        // the centre (0,0,0) and index 8 is (400,0,400).
        for (int x = -1; x < 2; x++)
        {
            for (int z = -1; z < 2; z++)
            {
                levelLocations.Add(new Vector3(400 * x, 0, 400 * z));
            }

        }
        
        // Draws without replacement from every level index. CheckForAssets guarantees at least
        // nine, so the nine draws below always have a pool to pick from.
        levels = Enumerable.Range(0, generator.levels.Count).ToList<int>();
        int[] generatedIndexes = new int[9];

        for (int i = 0; i < 9; i++)
        {
            // The values are unique, so removing by value deletes exactly the slot at randomIndex
            // and no level is picked twice.
            int randomIndex = Random.Range(0, levels.Count);
            generatedIndexes[i] = levels[randomIndex];
            levels.Remove(levels[randomIndex]);
        }

        GenerateLevelFromIndexes(generatedIndexes);
    }

    private void BeginGeneratingLevels()
    {
        // Runs on every seeding, before any level is placed.
        MaterialDrainValue.ResetCurrentMaterialIndex();

        if (generateLevels)
        {
            if (SceneManager.GetActiveScene().name != "Launcher" && SceneManager.GetActiveScene().name != "Esports Launcher")
            {
                // Only this step is skipped when generateLevels is false or the scene is a
                // launcher; the grid below still starts.
                GenerateLevel();
            }
        }

        // Started after the level prefabs are instantiated, which happens synchronously just
        // above.
        StartCoroutine(gridHandler.InitializeGrid());
    }

    void GenerateLevelFromIndexes(int[] generatedIndexes)
    {
        for (int i = 0; i < 9; i++)
        {
            // The position is in world space even though the tile is parented to this object, so
            // the later move of the parent shifts every tile together.
            var level = Instantiate(generator.levels[generatedIndexes[i]], levelLocations[i],
                Quaternion.Euler(Vector3.zero), transform);
            
            SetLayerAndTagRecursively(level, "Environment");
        }

        // Offsets the whole island, so the centre tile ends up at (-10,0,-10).
        transform.position = new Vector3(-10, 0, -10);
    }
    
    
    void SetLayerAndTagRecursively(GameObject obj, String layerName)
    {
        // The named layer and tag must both exist in the project's settings for the assignments
        // below to work.
        int index = LayerMask.NameToLayer(layerName);
        if (null == obj) return;
        obj.layer = index;
        obj.tag = layerName;
        foreach (Transform childTransform in obj.transform) {
            if (null == childTransform) continue;
            // Children on the Level Editor layer or carrying an ItemBase keep their own layer and
            // tag, and nothing below them is visited.
            if (childTransform.gameObject.layer == LayerMask.NameToLayer("Level Editor")) continue;
            if (childTransform.gameObject.GetComponent<ItemBase>()) continue;
            SetLayerAndTagRecursively(childTransform.gameObject, layerName);
        }


    }
    
    bool CheckForAssets()
    {
        // Tops up from testLevels until nine are reached. For example, 6 levels and 5 test levels
        // add only the first 3 test levels.
        if (generator.levels.Count < 9)
        {
            for (int i = 0; i < generator.testLevels.Count; i++)
            {
                generator.levels.Add(generator.testLevels[i]);
                if (generator.levels.Count == 9) break;
            }

            if (generator.levels.Count < 9)
            {
                Debug.LogError("You need at least nine (9) levels to generate a map. Please add more levels (Prefab) to the Assets/Levels folder.");
                return false;   
            }
        }

        if (generator.wands.Count < 1)
        {
            Debug.LogError(
                "You need at least one (1) wand to generate a map. Please add more wands (Prefab) to the Assets/Wands folder.");
            return false;
        }

        if (generator.hairStyles.Count < 1)
        {
            Debug.LogError(
                "You need at least one (1) hairstyle to generate a player. Please add more hairstyles (Prefab) to the Assets/HairStyles folder.");
            return false;
        }

        if (generator.hairColors.Count < 1)
        {
            Debug.LogError(
                "You need at least one (1) haircolor to generate a player. Please add more haircolors (Material) to the Assets/HairColors folder.");
            return false;
        }

        if (generator.playerTextures.Count < 1)
        {
            Debug.LogError(
                "You need at least one (1) player texture to generate a player. Please add more player textures (Texture) to the Assets/Textures/PlayerTextures folder.");
            return false;
        }

        return true;
    }

    void Update()
    {
    }

    [PunRPC]
    public void ChestOpened(int chestIndex, int playerID)
    {
        // Fills the chest list on first use; later RPCs reuse it.
        if (lootChests.Count <= 0)
        {
            GetLootChests();
        }

        // A chest index nobody has here makes the RPC do nothing.
        LootChestScript chest = GetChest(chestIndex);

        if (!chest)
        {
            return;
        }
        
        chest.ReleaseTheItems();
    }

    [PunRPC]
    public void ForceItemsOutOfChest(int chestIndex, int[] viewIDs)
    {
        if (lootChests.Count <= 0)
        {
            GetLootChests();
        }
        
        LootChestScript chest = GetChest(chestIndex);

        if (!chest)
        {
            return;
        }
        
        chest.ForceItemsOutOfChest(viewIDs);
    }

    [PunRPC]
    public void ForcePlayerDrop()
    {
        startMatchForced = true;
    }
    
    /// <summary>
    /// Looks up a chest by chestIndex, first in the cached list and then across every
    /// LootChestScript in the scene. If no tagged chest was ever found, the list stays empty and
    /// null is returned without that scan.
    /// </summary>
    LootChestScript GetChest(int chestIndex)
    {
        if (lootChests.Count <= 0)
        {
            return null;
        }

        LootChestScript chest = lootChests.Find((LootChestScript lootChest) => lootChest.chestIndex == chestIndex);

        if (!chest)
        {
            // Reaches chests missing from the list, such as untagged ones; each match is returned
            // but not added to the cache.
            arrayOfLoot = FindObjectsOfType<LootChestScript>();
            foreach (var item in arrayOfLoot)
            {
                if (item.chestIndex == chestIndex)
                {
                    return item;
                }
            }

            return null;
        }
        else
        {
            return chest;
        }
    }

    void GetLootChests()
    {
        // Only objects tagged LootChest that also have a LootChestScript are kept.
        GameObject[] chests = GameObject.FindGameObjectsWithTag("LootChest");

        foreach (GameObject chest in chests)
        {
            LootChestScript lootChestScript = chest.GetComponent<LootChestScript>();

            if (lootChestScript)
            {
                lootChests.Add(lootChestScript);
            }
        }
    }
}

/// <summary>
/// Serializable holder for the asset lists GameGenerator checks and draws from.
/// </summary>
[Serializable]
public class Generator
{
    [ReadOnly] public List<List<GameObject>> prefabObjects;
    [ReadOnly] public List<GameObject> levels;
    [ReadOnly] public List<GameObject> hairStyles;
    [ReadOnly] public List<GameObject> wands;
    [ReadOnly] public List<GameObject> testLevels;

    [ReadOnly] public List<Material> hairColors;
    [ReadOnly] public List<Texture> playerTextures;

    public Generator()
    {
        levels = new List<GameObject>();
        hairStyles = new List<GameObject>();
        wands = new List<GameObject>();
        testLevels = new List<GameObject>();
        hairColors = new List<Material>();
        playerTextures = new List<Texture>();

        // prefabObjects holds references to the same four GameObject lists, not copies; hairColors
        // and playerTextures are not in it.
        prefabObjects = new List<List<GameObject>>();
        prefabObjects.Add(levels);
        prefabObjects.Add(hairStyles);
        prefabObjects.Add(wands);
        prefabObjects.Add(testLevels);
    }

    public void Clear()
    {
        levels.Clear();
        hairStyles.Clear();
        wands.Clear();
        testLevels.Clear();
        hairColors.Clear();
        playerTextures.Clear();
        // Runs after the lists are emptied, so prefabObjects no longer refers to any list until it
        // is filled again.
        prefabObjects.Clear();
    }
}
