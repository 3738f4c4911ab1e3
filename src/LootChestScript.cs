/*
 * Picks and releases the loot of one chest. Awake attaches the chest under the nearest level
 * hierarchy, finds the GameGenerator, checks that some ancestor carries a LootRandomizer, then
 * sorts the generator's wands into rarity lists and draws totalItems picks into chestItems. A
 * local player pressing E inside the trigger opens it. Offline, ReleaseTheItems spawns copies at
 * once; online, the master client spawns networked scene objects and sends their view IDs so other
 * clients push the same items out through ForceItemsOutOfChest. The opened flag limits release to
 * once per chest instance.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

[PrimaryObject]
public class LootChestScript : MonoBehaviour
{
    private Animator anim;

    [HideInInspector]
    public GameGenerator chestGenerator;
    public int totalItems;
    public bool guaranteeGoldItem;
    /// <summary>
    /// Set by CheckMyParents; while false, Awake skips loot selection and chestItems stays empty.
    /// </summary>
    private bool canHaveLoot;

    [HideInInspector]
    public List<GameObject> potionItems;
    [HideInInspector]
    public List<GameObject> greyItems;
    [HideInInspector]
    public List<GameObject> greenItems;
    [HideInInspector]
    public List<GameObject> blueItems;
    [HideInInspector]
    public List<GameObject> purpleItems;
    [HideInInspector]
    public List<GameObject> goldItems;

    [HideInInspector]
    public List<GameObject> chestItems = new List<GameObject>();

    private bool opened = false;
    PhotonView photonView;
    [HideInInspector]
    public int chestIndex;
    /// <summary>
    /// Last error shown, so the same message is not logged again on every check.
    /// </summary>
    private string chestErrorMessage = "";

    [SerializeField]
    private Transform promptHolder;
    
    void Awake()
    {
        // Puts every mesh collider of the chest on the Ignore Raycast layer before anything else
        // runs.
        SetAllMeshCollidersToIgnoreRaycastsLayer(this.transform);
        opened = false;
        
        if(canHaveLoot == false)
        {
            if(SceneManager.GetActiveScene().name != "Tutorial Island")
            {
                 // Reparenting happens before CheckMyParents, so the check sees the new ancestors.
                 MakeChildOfNearestLevelPrefab();
            }
        }
        anim = GetComponent<Animator>();
        GameObject genObj = GameObject.FindGameObjectWithTag("Game Generator");
        // Without a tagged generator the fallback leaves photonView null, so opening takes the
        // offline ReleaseTheItems path even when connected.
        if(!genObj)
        {
            chestGenerator = FindObjectOfType<GameGenerator>();
        }
        else
        {
            chestGenerator = genObj.GetComponent<GameGenerator>();
            photonView = genObj.GetComponent<PhotonView>();
        }

        // The lists must exist before AddItemsByRarity fills them.
        InitializeChest();
        CheckMyParents(this.transform);
        // Unity's bool conversion treats a missing or destroyed generator as false.
        if(chestGenerator == false || canHaveLoot == false)
            return;

        AddItemsByRarity();
        AssignChestItemsRandomly();
    }

    /// <summary>
    /// Logs only when the message differs from the last one, but calls Debug.DebugBreak in both
    /// cases.
    /// </summary>
    void ShowErrorMessage(string _error)
    {
        if(_error != chestErrorMessage)
        {
            chestErrorMessage = _error;
            Debug.LogError(_error);
            Debug.DebugBreak();
        }
        else if(_error == chestErrorMessage)
        {
            Debug.DebugBreak();
        }
    }

    /// <summary>
    /// Depth-first over the whole hierarchy; objects without a MeshCollider keep their layer.
    /// </summary>
    void SetAllMeshCollidersToIgnoreRaycastsLayer(Transform _t)
    {
        for(int i=0; i < _t.childCount; i++)
        {
            SetAllMeshCollidersToIgnoreRaycastsLayer(_t.GetChild(i));
        }

        if(_t.gameObject.GetComponent<MeshCollider>())
        {
            _t.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
        }
    }

    /// <summary>
    /// Takes the Environment-tagged object closest to the chest, then climbs to the top of its run
    /// of Environment-tagged ancestors. If no such object exists, the parent is left unchanged.
    /// </summary>
    public void MakeChildOfNearestLevelPrefab()
    {
        GameObject[] levelParts = GameObject.FindGameObjectsWithTag("Environment");
        GameObject closestLevelPart = null;
        float closestDist = Mathf.Infinity;
        for (int i = 0; i < levelParts.Length; i++)
        {
            float dist = Vector3.Distance(levelParts[i].transform.position, transform.position);
            dist = Mathf.Abs(dist);
            if (dist < closestDist)
            {
                closestLevelPart = levelParts[i];
                closestDist = dist;
            }
        }
        if(closestLevelPart)
        {
            transform.parent = GetHighestParentWithTag(closestLevelPart.transform, "Environment");
        }
    }

    /// <summary>
    /// Climbs while the parent carries the tag. With A &gt; B &gt; C all tagged and C passed in, it
    /// returns A; with an untagged parent above B, it returns B.
    /// </summary>
    Transform GetHighestParentWithTag(Transform _child, string _tag)
    {
        if (_child.transform.parent)
        {
            if (_child.transform.parent.tag == _tag)
            {
                return GetHighestParentWithTag(_child.transform.parent, _tag);
            }
            else
            {
                return _child;
            }
        }
        else
        {
            return _child;
        }
    }

    /// <summary>
    /// Runs in the editor, so parenting errors show up without entering play mode.
    /// </summary>
    void OnDrawGizmos()
    {
        CheckMyParents(this.transform);
        // Detaching first makes localScale equal world scale; reattaching keeps that world scale,
        // so lossyScale ends at one.
        if(this.transform.lossyScale != Vector3.one)
        {
            if(transform.parent)
            {
                Transform parTemp = transform.parent;
                transform.parent = null;
                transform.localScale = Vector3.one;
                transform.parent = parTemp;
                
            }
            else
            {
                this.transform.localScale = Vector3.one;

            }
        }
    }

    /// <summary>
    /// Walks upward until a parent with a LootRandomizer is found. Example: chest &gt; Group &gt;
    /// Level, with the LootRandomizer on Level. Group lacks it but has a parent, so the walk
    /// recurses from Group, finds Level and sets canHaveLoot. Reaching a root without one fails,
    /// except on Tutorial Island, where any parenting passes.
    /// </summary>
    void CheckMyParents(Transform _kid)
    {
        
        if(_kid.parent == false)
        {
            if(SceneManager.GetActiveScene().name != "Tutorial Island")
            {
                canHaveLoot = false;
                ShowErrorMessage("The " + transform.name + " chest is not a child of a Level Prefab. Please click on this chest in the Hierarchy and drag it on top of your Level Prefab.");
                return;
            }
        }
        if (_kid.parent != false)
        {
            if (!_kid.parent.GetComponent<LootRandomizer>())
            {
                if(SceneManager.GetActiveScene().name != "Tutorial Island")
                {
                    if (_kid.parent.parent == false)
                    {
                        canHaveLoot = false;
                        ShowErrorMessage("The " + transform.name + " chest is not a child of a Level Prefab. Please click on this chest in the Hierarchy and drag it on top of your Level Prefab.");
                        return;
                    }
                    else
                    {
                        CheckMyParents(_kid.parent);
                        return;
                    }
                }
            }
        }
        canHaveLoot = true;
        chestErrorMessage = "";
    }

    /// <summary>
    /// Registers this chest with the local player's ItemUI. Network players and already opened
    /// chests are ignored.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (opened == true)
            return;

        

        if (other.gameObject.tag == "Player")
        {
            PlayerBase player = other.gameObject.GetComponent<PlayerBase>();
            if(!player)
                return;
            if (player.IsNetworkPlayer())
                return;
            
            player.ItemUI.lootChestDisplay = this.gameObject;
        }
    }

    /// <summary>
    /// Polls the key every physics step while a player stays inside the trigger.
    /// </summary>
    private void OnTriggerStay(Collider col)
    {
        if (col.gameObject.tag == "Player")
        {
            PhotonView photon = col.gameObject.GetPhotonView();
            if (photon)
            {
                // When connected, only the player this client controls can open the chest; offline
                // every player passes.
                if (photon.IsMine == false && PhotonNetwork.IsConnected)
                {
                    return;
                }
            }
            if (Input.GetKeyDown(KeyCode.E) && opened == false)
            {
                anim.SetTrigger("OpenChest");
                
                // Online, the RPC needs the generator's view; without it the chest opens locally.
                if(PhotonNetwork.IsConnected && photonView)
                {
                    PhotonDebugger.IncrementNumberOfMessages("open chest");
                    // The animation plays here. ReleaseTheItems is then reached through the
                    // generator's RPC handling, on this client too.
                    photonView.RPC("ChestOpened", RpcTarget.AllBuffered, chestIndex, photon.ViewID);
                }
                else ReleaseTheItems();
            }
        }
    }

    /// <summary>
    /// Clears the display only if it still points at this chest, so leaving one chest doesn't clear
    /// another's prompt.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        
        if (other.gameObject.tag == "Player")
        {
            PlayerBase player = other.gameObject.GetComponent<PlayerBase>();
            if(!player)
                return;
            if (player.IsNetworkPlayer())
                return;
            
            if(player.ItemUI.lootChestDisplay == this.gameObject)
            {
                player.ItemUI.lootChestDisplay = null;
            }
        }
    }

    /// <summary>
    /// Every client marks the chest opened and plays the animation, but only the master client or
    /// an offline game spawns items.
    /// </summary>
    public void ReleaseTheItems()
    {
        if (opened == true)
            return;
        if(PhotonNetwork.IsConnected && !PhotonNetwork.IsMasterClient)
        {
            anim.SetTrigger("OpenChest");
            opened = true;
            return;
        }
        
        anim.SetTrigger("OpenChest");
        opened = true;

        // Filled only by the master client online; offline the IDs stay zero and are not sent.
        int[] viewIDs = new int[chestItems.Count];

        for (int i = 0; i < chestItems.Count; i++)
        {
            // Fans the items 45 degrees apart around the chest's forward: -72, -27, 18, 63 and 108
            // degrees for five items.
            Vector3 dir = Quaternion.Euler(0, i * 45 + -72, 0) * transform.forward;
            Vector3 pos = transform.position;
            // Items appear 1.75 units above the chest origin.
            pos.y = pos.y + 1.75f;
            GameObject thisItem = null;
            if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient)
            {
                string itemType = "";
                // The network prefab path is built from the item name: a name containing Potion
                // resolves under Potions/, every other name under Wands/.
                if (chestItems[i].name.Contains("Potion"))
                {
                    itemType = "Potions/";
                }
                else
                {
                    itemType = "Wands/";
                }

                thisItem = PhotonNetwork.InstantiateSceneObject(itemType + chestItems[i].name, pos, chestItems[i].transform.rotation, 0, null);
                viewIDs[i] = thisItem.GetPhotonView().ViewID;
            }
            else if(!PhotonNetwork.IsConnected)
            {
                thisItem = Instantiate(chestItems[i], pos, chestItems[i].transform.rotation);
            }
            
            if(thisItem)
                StartCoroutine(WaitAndForceItemsOut(thisItem.GetComponent<ItemBase>(), dir));
        }
        
        // Buffered, so clients that join later still receive the view IDs and push the items.
        if(PhotonNetwork.IsConnected && photonView)
        {
            PhotonDebugger.IncrementNumberOfMessages("open chest");
            photonView.RPC("ForceItemsOutOfChest", RpcTarget.OthersBuffered, chestIndex, viewIDs);
        }
        //Remove the Chest interface from the player
        ItemUI ui = FindObjectOfType<ItemUI>();
        // Uses the first ItemUI found in the scene.
        if(ui && ui.lootChestDisplay == this.gameObject)
        {
            ui.lootChestDisplay = null;
        }
    }

    /// <summary>
    /// Waits half a second of unscaled time, then pushes the item with force 450 along its fan
    /// direction.
    /// </summary>
    IEnumerator WaitAndForceItemsOut(ItemBase _item, Vector3 _dir)
    {
        yield return new WaitForSecondsRealtime(0.5f);
        _item.AddForceToItem(450, _dir);
    }

    /// <summary>
    /// potionItems is not reset here; AddPotions assigns it later.
    /// </summary>
    void InitializeChest()
    {
        chestItems = new List<GameObject>();
        greyItems = new List<GameObject>();
        greenItems = new List<GameObject>();
        blueItems = new List<GameObject>();
        purpleItems = new List<GameObject>();
        goldItems = new List<GameObject>();

        chestItems.Clear();
        greyItems.Clear();
        greenItems.Clear();
        blueItems.Clear();
        purpleItems.Clear();
        goldItems.Clear();
    }

    void AddItemsByRarity()
    {
        AddWandsByRarity();
        AddPotions();
    }

    /// <summary>
    /// Skips null entries and objects without a NewWandScript. Rarities other than the five listed
    /// are not added to any list.
    /// </summary>
    void AddWandsByRarity()
    {
        for (int i = 0; i < chestGenerator.generator.wands.Count; i++)
        {
            if (!chestGenerator.generator.wands[i])
                continue;
            if (!chestGenerator.generator.wands[i].GetComponent<NewWandScript>())
                continue;
            if (chestGenerator.generator.wands[i].GetComponent<NewWandScript>().Rarity == Rarity.Basic)
            {
                greyItems.Add(chestGenerator.generator.wands[i]);
            }
            else if (chestGenerator.generator.wands[i].GetComponent<NewWandScript>().Rarity == Rarity.Normal)
            {
                greenItems.Add(chestGenerator.generator.wands[i]);
            }
            else if (chestGenerator.generator.wands[i].GetComponent<NewWandScript>().Rarity == Rarity.Unique)
            {
                blueItems.Add(chestGenerator.generator.wands[i]);
            }
            else if (chestGenerator.generator.wands[i].GetComponent<NewWandScript>().Rarity == Rarity.Super)
            {
                purpleItems.Add(chestGenerator.generator.wands[i]);
            }
            else if (chestGenerator.generator.wands[i].GetComponent<NewWandScript>().Rarity == Rarity.Extraordinary)
            {
                goldItems.Add(chestGenerator.generator.wands[i]);
            }
        }
    }

    void AddPotions()
    {
        // Shares the generator's list. Potion picks never remove entries, so the generator's
        // potions stay intact.
        potionItems = chestGenerator.potions;
    }

    /// <summary>
    /// Records a rarity code from 1 to 5 and a list index for each wand slot; potion slots leave
    /// their entries at 0.
    /// </summary>
    void AssignChestItemsRandomly()
    {
        int[] rarities = new int[totalItems]; 
        int[] indexes = new int[totalItems];

        int totalPots = 0;
 
        // Fills slot 0 with a random gold item, then empties the gold list so no second gold item
        // can be drawn. With no gold items, nothing is added.
        if(guaranteeGoldItem == true)
        {
            int itemIndex = Random.Range(0, goldItems.Count);
            rarities[0] = 5;
            indexes[0] = itemIndex;
            if(goldItems.Count != 0)
                chestItems.Add(goldItems[itemIndex]);
            goldItems.Clear();
        }

        // Ends when totalItems picks are made, or at the break below when a roll finds no
        // non-empty tier at or above its band.
        while(chestItems.Count != totalItems)
        {
            // While fewer than two potions are picked, randPot is 0 to 3, so a green or higher
            // pick becomes a potion one time in four.
            int randPot = totalPots < 2 ? Random.Range(0, 4) : 0;
            // Bands are 1-35 grey, 36-65 green, 66-85 blue, 86-95 purple and 96-100 gold. An empty
            // tier falls through to the next one up, so a roll of 20 with no grey items takes a
            // green item. With a guaranteed gold item the roll stops at 95.
            int randWandOrPot = guaranteeGoldItem == true ? Random.Range(1, 96) : Random.Range(1, 101);
            
            if (randWandOrPot <= 35 && greyItems.Count != 0)
            {
                // The roll is reused as the index into the chosen list.
                randWandOrPot = Random.Range(0, greyItems.Count);
                // Written before AssignChestItem adds the item, so the current count is this
                // slot's position.
                rarities[chestItems.Count] = 1;
                indexes[chestItems.Count] = randWandOrPot;
                AssignChestItem(Rarity.Basic, randWandOrPot);
            }
            else if (randWandOrPot <= 65 && greenItems.Count != 0)
            {
                //Get a chance to get a potion instead of a wand
                if(randPot == 3)
                {
                    // The potion index follows the tier: 0 for green, 1 for blue, 2 for purple and
                    // 3 for gold, so at least four potions are needed.
                    AddItemToChestFromList(ref potionItems, 0, false);
                    totalPots++;
                }
                else
                {
                    randWandOrPot = Random.Range(0, greenItems.Count);
                    rarities[chestItems.Count] = 2;
                    indexes[chestItems.Count] = randWandOrPot;
                    AssignChestItem(Rarity.Normal, randWandOrPot);
                }
            }
            else if (randWandOrPot <= 85 && blueItems.Count != 0)
            {
                //Get a chance to get a potion instead of a wand
                if(randPot == 3)
                {
                    AddItemToChestFromList(ref potionItems, 1, false);
                    totalPots++;
                }
                else
                {
                    randWandOrPot = Random.Range(0, blueItems.Count);
                    rarities[chestItems.Count] = 3;
                    indexes[chestItems.Count] = randWandOrPot;
                    AssignChestItem(Rarity.Unique, randWandOrPot);
                }
            }
            else if (randWandOrPot <= 95 && purpleItems.Count != 0)
            {
                //Get a chance to get a potion instead of a wand
                if(randPot == 3)
                {
                    AddItemToChestFromList(ref potionItems, 2, false);
                    totalPots++;
                }
                else
                {
                    randWandOrPot = Random.Range(0, purpleItems.Count);
                    rarities[chestItems.Count] = 4;
                    indexes[chestItems.Count] = randWandOrPot;
                    AssignChestItem(Rarity.Super, randWandOrPot);
                }
            }
            else if(goldItems.Count != 0)
            {
                //Get a chance to get a potion instead of a wand
                if(randPot == 3)
                {
                    AddItemToChestFromList(ref potionItems, 3, false);
                    totalPots++;
                }
                else
                {
                    randWandOrPot = Random.Range(0, goldItems.Count);
                    rarities[chestItems.Count] = 5;
                    indexes[chestItems.Count] = randWandOrPot;
                    AssignChestItem(Rarity.Extraordinary, randWandOrPot);
                }
            }
            else
            {
                break;
            }
        }
    }

    /// <summary>
    /// Each pick removes its item from its list, so the recorded indexes only match when they are
    /// replayed in their original order.
    /// </summary>
    void AssignChestItemsRemote(int[] _rarities, int[] _indexes)
    {
        for(int i=0; i < _rarities.Length; i++)
        {
            AssignChestItem((Rarity)_rarities[i], _indexes[i]);
        }
    }

    /// <summary>
    /// A value outside the five cases adds nothing.
    /// </summary>
    void AssignChestItem(Rarity _rarity, int _index)
    {
        switch(_rarity)
        {
            case Rarity.Basic:
            {
                AddItemToChestFromList(ref greyItems, _index, true);
            }
            break;
            case Rarity.Normal:
            {
                AddItemToChestFromList(ref greenItems, _index, true);
            }
            break;
            case Rarity.Unique:
            {
                AddItemToChestFromList(ref blueItems, _index, true);
            }
            break;
            case Rarity.Super:
            {
                AddItemToChestFromList(ref purpleItems, _index, true);
            }
            break;
            case Rarity.Extraordinary:
            {
                AddItemToChestFromList(ref goldItems, _index, true);
            }
            break;
        }
    }

    /// <summary>
    /// Wand picks are removed so the same wand is not drawn twice; potions pass false and stay.
    /// </summary>
    void AddItemToChestFromList(ref List<GameObject> _rarityItemsList, int _index, bool _removeItem)
    {
        chestItems.Add(_rarityItemsList[_index]);
        if(_removeItem == true)
            _rarityItemsList.Remove(_rarityItemsList[_index]);
    }

    /// <summary>
    /// On other clients, finds each spawned item by view ID and pushes it along the same fan as the
    /// master; IDs not found are skipped. On the master client it only plays the animation.
    /// </summary>
    public void ForceItemsOutOfChest(int[] viewIDs)
    {
        anim.SetTrigger("OpenChest");

        if (PhotonNetwork.IsConnected && !PhotonNetwork.IsMasterClient)
        {
            for (int i = 0; i < viewIDs.Length; i++)
            {
                PhotonView item = PhotonView.Find(viewIDs[i]);
                GameObject thisItem = item ? item.gameObject : null;
                
                Vector3 dir = Quaternion.Euler(0, i * 45 + -72, 0) * transform.forward;
                if(thisItem)
                    StartCoroutine(WaitAndForceItemsOut(thisItem.GetComponent<ItemBase>(), dir));
            }
        }
    }

    /// <summary>
    /// Clamps totalItems to between 2 and 5.
    /// </summary>
    [ExecuteInEditMode]
    void OnValidate()
    {
        if(totalItems > 5)
        {
            totalItems = 5;
        }
        if(totalItems < 2)
        {
            totalItems = 2;
        }
    }
}
