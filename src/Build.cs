/*
 * Turns local build input and reported damage and drain into batched network messages, and applies
 * the batches other clients send. Update polls the build handler, records each accepted placement,
 * then calls HandleNetworkUpdates. At most every half second of unscaled time, that method packs
 * pending placements, summed health changes and summed grayscale changes into parallel arrays for
 * one RPC to the other clients, then starts empty batches. NetworkBuiltObjects applies a received
 * batch, deferring it through a coroutine while the grid is still initializing.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class Build : MonoBehaviour
{
    public BuildHandler buildHandler;
    public PhotonView photonView;
    /// <summary>
    /// Seconds of unscaled time between two outgoing batches.
    /// </summary>
    float sendRate = 0.5f;

    /// <summary>
    /// One placement recorded locally and waiting for the next batch; the block type is sent as a
    /// byte, so its enum values must fit in 0 to 255.
    /// </summary>
    struct BuiltBlock
    {
        public int index;
        public float rotation;
        public BlockType blockType;

        public BuiltBlock(int _index, float _rotation, BlockType _blockType)
        {
            index = _index;
            rotation = _rotation;
            blockType = _blockType;
        }
    }

    private List<BuiltBlock> builtBlocks;
    /// <summary>
    /// Pending health changes keyed by grid index; repeated reports for one index within a send
    /// window are summed into one entry.
    /// </summary>
    private Dictionary<int, float> healthUpdate;
    /// <summary>
    /// Pending grayscale changes keyed by material drain index, summed the same way.
    /// </summary>
    private Dictionary<int, float> grayScaleUpdates;
    private float nextSendTime;

    // Start is called before the first frame update
    void Start()
    {
        // An Inspector reference wins; otherwise the handler is looked up by tag, and stays unset
        // if no object carries that tag.
        if (!buildHandler)
        {
            var bh = GameObject.FindGameObjectWithTag("BuildHandler");
            if (bh)
            {
                buildHandler = bh.GetComponent<BuildHandler>();
            }
        }

        if (!photonView)
        {
            photonView = GetComponent<PhotonView>();
        }

        // The batches are created here, so AddHealthUpdate and AddGrayScaleUpdate must not run
        // before Start.
        builtBlocks = new List<BuiltBlock>();
        healthUpdate = new Dictionary<int, float>();
        grayScaleUpdates = new Dictionary<int, float>();
    }

    // Update is called once per frame
    void Update()
    {
        // When the handler reports no build handling this frame, input is skipped but pending
        // damage and drain still go out.
        if (!buildHandler.UpdateBuildHandling())
        {
            HandleNetworkUpdates();
            return;
        }

        // Left click and the H key both place a block; a placement is recorded only when
        // OnBuildInput accepts it, using the grid node, rotation and block type the handler holds
        // after that call.
        if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.H))
        {
            // build
            if (buildHandler.OnBuildInput())
            {
                var gn = buildHandler.GetGridNode();
                GridObject gridObj = buildHandler.GetCurrentBlock();
                var builtBlock = new BuiltBlock(gn.index, buildHandler.GetRotation(), gridObj.blockType);

                builtBlocks.Add(builtBlock);
            }
        }


        HandleNetworkUpdates();
    }

    void HandleNetworkUpdates()
    {
        // Offline, this returns before the send and before the batches are replaced.
        if (!PhotonNetwork.IsConnected)
        {
            return;
        }

        // Example: a send at time 10.0 sets the next check to 10.5, so calls at 10.2 and 10.4 do
        // nothing.
        if (Time.unscaledTime > nextSendTime)
        {
            nextSendTime = Time.unscaledTime + sendRate;

            // An empty window sends nothing, but the batches are still replaced below.
            if (builtBlocks.Count > 0 || healthUpdate.Count > 0 || grayScaleUpdates.Count > 0)
            {
                int[] indexes = new int[builtBlocks.Count];
                float[] rotations = new float[builtBlocks.Count];
                byte[] blockTypes = new byte[builtBlocks.Count];

                int[] damagedIndexes = new int[healthUpdate.Count];
                float[] damagedHealth = new float[healthUpdate.Count];

                int[] grayScaleIndexes = new int[grayScaleUpdates.Count];
                float[] grayScaleValues = new float[grayScaleUpdates.Count];

                for (int i = 0; i < builtBlocks.Count; i++)
                {
                    indexes[i] = builtBlocks[i].index;
                    rotations[i] = builtBlocks[i].rotation;
                    blockTypes[i] = (byte)builtBlocks[i].blockType;
                }


                // Keys and values are written at the same position, so each damaged index stays
                // paired with its summed health.
                int index = 0;
                foreach (var v in healthUpdate)
                {
                    damagedIndexes[index] = v.Key;
                    damagedHealth[index] = v.Value;
                    index++;
                }

                index = 0;
                foreach (var v in grayScaleUpdates)
                {
                    grayScaleIndexes[index] = v.Key;
                    grayScaleValues[index] = v.Value;
                    index++;
                }

                PhotonDebugger.IncrementNumberOfMessages("build");
                // Target Others leaves out the sender, which has already applied its own builds,
                // damage and drain locally.
                photonView.RPC("NetworkBuiltObjects", RpcTarget.Others, indexes, rotations, blockTypes, damagedIndexes, damagedHealth,
                grayScaleIndexes, grayScaleValues);
            }

            // Fresh collections start the next window; anything added after this point goes into
            // the next RPC.
            builtBlocks = new List<BuiltBlock>();
            healthUpdate = new Dictionary<int, float>();
            grayScaleUpdates = new Dictionary<int, float>();
        }
    }

    /// <summary>
    /// Sums with any drain already pending for the index, like AddHealthUpdate.
    /// </summary>
    public void AddGrayScaleUpdate(int materialDrainValueIndex, float grayScale)
    {
        if (grayScaleUpdates.ContainsKey(materialDrainValueIndex))
        {
            grayScaleUpdates[materialDrainValueIndex] += grayScale;
        }
        else
        {
            grayScaleUpdates.Add(materialDrainValueIndex, grayScale);
        }
    }

    /// <summary>
    /// Adds to any health change already pending for the grid index instead of replacing it; 5 and
    /// then 3 on index 12 send one entry of 8.
    /// </summary>
    public void AddHealthUpdate(int gridIndex, float health)
    {
        if (healthUpdate.ContainsKey(gridIndex))
        {
            healthUpdate[gridIndex] += health;
        }
        else
        {
            healthUpdate.Add(gridIndex, health);
        }
    }

    /// <summary>
    /// Gives the length shared by all arrays, so mismatched arrays from the network are read only
    /// as far as the shortest; any null array gives 0 and skips that section. Example: lengths 3, 3
    /// and 2 give 2.
    /// </summary>
    private static int CommonLength(params System.Array[] arrays)
    {
        int length = int.MaxValue;
        foreach (var array in arrays)
        {
            if (array == null)
            {
                return 0;
            }
            length = Mathf.Min(length, array.Length);
        }
        return length;
    }

    [PunRPC]
    public void NetworkBuiltObjects(int[] indexes, float[] rotations, byte[] blockTypes, int[] damagedIndexes, 
        float[] damagedHealth, int[] grayScaleIndexes, float[] grayScaleValues)
    {
        // While the grid is initializing, the whole batch is handed to a coroutine instead of
        // being applied now.
        if (GridHandler.initializing)
        {
            StartCoroutine(WaitAndNetworkBuiltObjects(indexes, rotations, blockTypes, damagedIndexes,
            damagedHealth, grayScaleIndexes, grayScaleValues));
            return;
        }

        // Builds go first, then damage, then drain, each in array order.
        int builtCount = CommonLength(indexes, rotations, blockTypes);
        for (int i = 0; i < builtCount; i++)
        {
            buildHandler.BuildObjectRemotely(indexes[i], rotations[i], (BlockType)blockTypes[i]);
        }

        int damagedCount = CommonLength(damagedIndexes, damagedHealth);
        for (int i = 0; i < damagedCount; i++)
        {
            buildHandler.DoDamageToBuiltObject(damagedIndexes[i], damagedHealth[i]);
        }

        int grayScaleCount = CommonLength(grayScaleIndexes, grayScaleValues);
        for (int i = 0; i < grayScaleCount; i++)
        {
            // A drain index with no matching MaterialDrainValue is logged and skipped, and the
            // rest of the batch still runs.
            var drainValue = MaterialDrainValue.GetMaterialDrainValue(grayScaleIndexes[i]);
            if (drainValue)
            {
                drainValue.HandleDrain(grayScaleValues[i]);
            }
            else
            {
                Debug.Log("no material drain value script found matching index: " + grayScaleIndexes[i]);
            }
        }

    }

    /// <summary>
    /// Polls once per frame until initialization ends, then applies the batch exactly as
    /// NetworkBuiltObjects would.
    /// </summary>
    private IEnumerator WaitAndNetworkBuiltObjects(int[] indexes, float[] rotations, byte[] blockTypes, int[] damagedIndexes,
        float[] damagedHealth, int[] grayScaleIndexes, float[] grayScaleValues)
    {
        while (GridHandler.initializing)
        {
            yield return null;
        }

        int builtCount = CommonLength(indexes, rotations, blockTypes);
        for (int i = 0; i < builtCount; i++)
        {
            buildHandler.BuildObjectRemotely(indexes[i], rotations[i], (BlockType)blockTypes[i]);
        }

        int damagedCount = CommonLength(damagedIndexes, damagedHealth);
        for (int i = 0; i < damagedCount; i++)
        {
            buildHandler.DoDamageToBuiltObject(damagedIndexes[i], damagedHealth[i]);
        }

        int grayScaleCount = CommonLength(grayScaleIndexes, grayScaleValues);
        for (int i = 0; i < grayScaleCount; i++)
        {
            var drainValue = MaterialDrainValue.GetMaterialDrainValue(grayScaleIndexes[i]);
            if (drainValue)
            {
                drainValue.HandleDrain(grayScaleValues[i]);
            }
            else
            {
                Debug.Log("no material drain value script found matching index: " + grayScaleIndexes[i]);
            }
        }

    }
}
