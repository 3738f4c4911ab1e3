/*
 * Gives a player a random skin texture, hairstyle and hair colour on the owning client and
 * replicates the choice to other clients. Awake finds the GameGenerator, skips remote copies while
 * connected, reseeds Unity's random generator from the clock, rolls the indices, then restores the
 * generator's seed. The indices go out in a buffered RPC that SetPlayerPlayerTextures receives,
 * and it reuses the same texture and hair helpers.
 */
using BattleRoyale;
using Photon.Pun;
using UnityEngine;

public class PlayerRandomizer : MonoBehaviour
{
    GameGenerator playerGenerator;

    [HideInInspector]
    public Transform playerHead;

    PhotonView view;

    void Awake()
    {
        playerGenerator = FindObjectOfType<GameGenerator>();

        // Without the generator or the head bone there is nothing to pick from or attach to, so
        // randomization is skipped.
        if (!playerGenerator || !playerHead)
        {
            return;
        }

        view = GetComponent<PhotonView>();

        // A view not owned by this client waits for the owner's RPC when connected; offline, every
        // instance randomizes itself.
        if (view && !view.IsMine && PhotonNetwork.IsConnected)
        {
            return;
        }

        // generates randomizer seed
        Random.InitState(System.DateTime.Now.Millisecond + (int)(Time.unscaledTime * 1000f));
        RandomizePlayer();

        // sets chunk instancing back to the seed
        GameGenerator.SetRandomToOldSeed();
    }

    void RandomizePlayer()
    {
        // randomizes skin texture
        int skinTextureIndex = Random.Range(0, playerGenerator.generator.playerTextures.Count);
        AddSkinTexture(skinTextureIndex);

        // randomizes hairstyle
        int hairStyleIndex = Random.Range(0, playerGenerator.generator.hairStyles.Count);
        int hairColorIndex = Random.Range(0, playerGenerator.generator.hairColors.Count);
        AddHair(hairStyleIndex, hairColorIndex);

        // sends the chosen appearance to the other clients
        if (view && PhotonNetwork.IsConnected)
        {
            PhotonDebugger.IncrementNumberOfMessages("set player textures");
            // OthersBuffered keeps the call on the server so players who join later also receive
            // it; the sender has already applied the look locally.
            view.RPC("SetPlayerPlayerTextures", RpcTarget.OthersBuffered, view.ViewID, skinTextureIndex, hairStyleIndex, hairColorIndex);
        }
    }

    void AddSkinTexture(int skinTextureIndex)
    {
        // Each player gets a new material, so setting its texture leaves other bodies unchanged.
        Material skinMat = new Material(Shader.Find("Standard"));

        skinMat.mainTexture = playerGenerator.generator.playerTextures[skinTextureIndex];

        // sets the body texture to the new material with the skin texture
        GetComponentInChildren<SkinnedMeshRenderer>().material = skinMat;
    }


    void AddHair(int hairStyleIndex, int hairColorIndex)
    {
        // adds the hair as a child of the head bone
        GameObject hair = Instantiate(playerGenerator.generator.hairStyles[hairStyleIndex], playerHead.position, Quaternion.Euler(playerGenerator.generator.hairStyles[hairStyleIndex].transform.eulerAngles), playerHead);

        // applies the random hair color to the new hair
        if (hair.transform.childCount > 0)
        {
            // Hair prefabs with children keep a skinned mesh on their first child; otherwise the
            // root holds a plain MeshRenderer.
            hair.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().material = playerGenerator.generator.hairColors[hairColorIndex];
        }
        else
        {
            hair.GetComponent<MeshRenderer>().material = playerGenerator.generator.hairColors[hairColorIndex];
        }
    }

    [PunRPC]
    void SetPlayerPlayerTextures( int viewID, int skinTextureIndex, int hairStyleIndex, int hairColorIndex)
    {
        if(!view)
        {
            view = GetComponent<PhotonView>();
        }

        // Applies the look only when the sent view ID matches this object's view.
        if(view.ViewID != viewID)
        {
            return;
        }

        AddSkinTexture(skinTextureIndex);
        AddHair(hairStyleIndex, hairColorIndex);
    }
}
