/*
 * Runs one match's start sequence: show the loading screen, wait until loading is done, open the
 * drop map, then spawn. Offline, FinishLoadingThenStart waits for GridHandler.initializing to
 * clear. Online, it polls the room every frame until more than one player is present and none has
 * "loading" set true, or until generator.startMatchForced is set. It then hides the loading
 * screen, opens the map, and starts SpawnPlayers. SpawnPlayers waits 20 real seconds, spawns the
 * llama from the generator's restored seed, and spawns the local player at the map pin or at a
 * random point, or starts spectating.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class StartMatch : MonoBehaviour
{
    public GameObject playerPrefab;

    public GameObject llamaPrefab;

    public GameObject[] wandPrefabs;

    public GameObject chestPrefab;

    private MapScript mapScript;

    public bool spawningPlayer;

    public bool loading;

    public int minWands = 100;

    public int maxWands = 150;

    public GameObject StaticLoadingScreen;

    /// <summary>
    /// Static, so its value survives scene reloads. Awake resets it so that each new match scene
    /// starts false until SpawnPlayers sets it.
    /// </summary>
    public static bool matchStarted;

    public AudioManager audioManager;

    public GameGenerator generator;

    private void Awake()
    {
        matchStarted = false;
        StaticLoadingScreen.SetActive(true);
    }
    void Start()
    {
        StartCoroutine(FinishLoadingThenStart());
    }

    IEnumerator FinishLoadingThenStart()
    {
        loading = true;

        if (!PhotonNetwork.IsConnected)
        {
            // Offline there are no other players to wait for, so only the grid's initialization
            // holds the start back.
            while (GridHandler.initializing)
            {
                yield return null;
            }
        }
        else
        {
            bool completed = false;
            float forceStartTimer = 0;
            while (!completed && !generator.startMatchForced)
            {
                if (!PhotonNetwork.IsConnected)
                {
                    // Leaving the room or disconnecting ends the coroutine here, so the loading
                    // screen stays up and nothing spawns.
                    yield break;
                }

                if ( PhotonNetwork.CurrentRoom == null)
                {
                    yield break;
                }

                Dictionary<int, Player> players = PhotonNetwork.CurrentRoom.Players;
                // With one player or fewer, the loop only yields and retries. It can then only end
                // through startMatchForced or a disconnect.
                if (players.Count > 1)
                {
                    completed = true;
                    foreach (KeyValuePair<int, Player> pair in players)
                    {
                        // When any player still reports loading true, completed is reset, one
                        // frame passes and the scan restarts on the next pass. If none is loading,
                        // completed stays true and the loop ends without yielding.
                        if (pair.Value.CustomProperties.TryGetValue("loading", out var isLoading))
                        {
                            if (!(bool)isLoading) continue;
                            completed = false;
                            yield return null;
                            break;


                        }
                        else
                        {
                            // A player without the "loading" property is logged but does not hold
                            // back the start.
                            Debug.LogError("UserID: " + pair.Value.UserId+", No Loading Value");
                        }
                    }

                    if (PhotonNetwork.IsMasterClient)
                    {
                        // Only the master accumulates real time, and only on passes with more than
                        // one player present. Once the total passes 45 seconds, it sends
                        // ForcePlayerDrop to all clients as a buffered RPC.
                        forceStartTimer += Time.unscaledDeltaTime;
                        if (forceStartTimer > 45)
                        {
                            generator.GetComponent<PhotonView>().RPC("ForcePlayerDrop", RpcTarget.AllBuffered);
                        }
                    }
                }
                else
                {
                    yield return null;
                }
            }
        }

        loading = false;
        audioManager.StopMusic();
        StaticLoadingScreen.SetActive(false);
        // The map must be found here, before SpawnPlayers runs, because SpawnPlayers reads the pin
        // from mapScript.
        mapScript = GameObject.FindGameObjectWithTag("Map Cam").GetComponent<MapScript>();
        mapScript.OpenMapForPlayerToChooseLocationForDrop();

        StartCoroutine(SpawnPlayers());
    }


    IEnumerator SpawnPlayers()
    {
        spawningPlayer = true;
        matchStarted = true;
        bool joinAsSpectator = false;
        if (PhotonNetwork.IsConnected)
        {
            // Offline, or when the property is absent, the player joins as a normal player.
            if (PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("IsSpectator", out var isSpectator))
            {
                joinAsSpectator = (bool)isSpectator;
            }
        }
        // Real-time wait, so it is unaffected by Time.timeScale. It gives the player time to place
        // a pin on the open map.
        yield return new WaitForSecondsRealtime(20);
        GameGenerator.SetRandomToOldSeed();
        SpawnLlama();
        // Reseeding from the clock after the llama spawns makes the random drop point depend on
        // when this runs, rather than on the seed restored just before.
        UnityEngine.Random.InitState(System.DateTime.Now.Millisecond + (int)(Time.unscaledTime * 1000));

        if (!joinAsSpectator)
        {
            if (!mapScript.HasPinBeenPlaced())
            {
                SpawnLocalPlayerRandomly();
            }
            else
            {
                SpawnLocalPlayer(mapScript.GetWorldPositionOfPin());
            }
        }
        else
        {
            GameObject.FindGameObjectWithTag("Game Manager").GetComponent<SpectatorController>().SpectateAnyPlayer();
        }

        // Restores the generator's seed again after the player's random spawn has used the
        // clock-based seed.
        GameGenerator.SetRandomToOldSeed();

        if (!joinAsSpectator)
        {
            mapScript.CloseMapForPlayerToChooseLocationForDrop();
        }
        spawningPlayer = false;

    }



    private void SpawnLlama() //spawn a random location
    {
        Vector3 spawnPoint = GetRandomSpawnPoint();
        spawnPoint.y += 4;
        if (llamaPrefab)
        {
            Instantiate(llamaPrefab, spawnPoint, Quaternion.identity);
        }
    }

    private void SpawnLocalPlayer(Vector3 spawnPoint) //spawn where they pinned from map
    {
        // Players drop from 150 units above the chosen point. For example, ground height 12 gives
        // y = 162.
        spawnPoint.y += 150;
        if (PhotonNetwork.IsConnected)
        {
            // Online, the player is created from the "player" resource so that it is networked,
            // rather than from playerPrefab.
            PhotonNetwork.Instantiate("player", spawnPoint, Quaternion.identity);
            audioManager.transform.GetComponentInParent<Rotate>().canRot = false;
        }
        else
        {
            Instantiate(playerPrefab, spawnPoint, Quaternion.identity);
            audioManager.transform.GetComponentInParent<Rotate>().canRot = false;
        }

    }

    private void SpawnLocalPlayerRandomly() //spawn a random location
    {
        SpawnLocalPlayer(GetRandomSpawnPoint());
    }

    private void SpawnLocalPlayerAtPosition(Vector2 mapPoint)//spawn where they pinned from map
    {
        SpawnLocalPlayer(GetSpawnPointFromMapPoint(mapPoint));
    }

    private Vector3 GetRandomSpawnPoint()
    {
        // The integer Random.Range overload excludes its maximum, so x and z are whole numbers
        // from -500 to 499. The ray starts at height 300 and points straight down.
        Vector3 spawnPoint = new Vector3(Random.Range(-500, 500), 300, Random.Range(-500, 500));

        Ray ray = new Ray(spawnPoint, new Vector3(0f, -1f, 0f));
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            // A hit snaps y to the surface, for example (120, 12, -40). With no hit, y stays 300,
            // before the callers add 4 for the llama or 150 for the player.
            spawnPoint.y = hit.point.y;
        }
        return spawnPoint;
    }

    private Vector3 GetSpawnPointFromMapPoint(Vector2 mapPoint)
    {
        // The implicit Vector2-to-Vector3 conversion copies x and y and sets z to 0, so (30, 40)
        // becomes (30, 40, 0).
        return mapPoint;
    }
}
