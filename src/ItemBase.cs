/*
 * A Photon-networked item that a player can pick up, hold and drop. While it is not in an
 * inventory, each Update keeps it on the Environment layer, or pulls it down if nothing is below,
 * and holds its per-type scale and a slow spin. A local player inside its trigger who presses E
 * places it in the first null inventory slot, parents it to the right hand and hides it.
 * HandleDrop undoes that state. The DropItem RPCs find the holder by actor number and pass the
 * drop to PlayerBase.DropItem. AddForceToItem throws the item along a two-segment arc.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awake reads both required components, and the ground check uses the collider's radius.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(SphereCollider))]
public class ItemBase : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Variables
    /// </summary>
    [HideInInspector] public GameObject 
        myOwner;
    [HideInInspector] public Image 
        background;
    /// <summary>
    /// ItemRotation holds the euler angles applied each grounded frame: a tilt set by type, plus
    /// yaw that keeps growing.
    /// </summary>
    [HideInInspector] public Vector3
        lastPos,
        ItemRotation;
    [HideInInspector] public LayerMask 
        layerMask;
    private bool m_canStack;
    /// <summary>
    /// DropItemStack sets this, and a value of zero makes the master client destroy the item.
    /// </summary>
    [HideInInspector] public int 
        stackNumber;
    [HideInInspector] public ItemType
        itemType;
    private SphereCollider sphereCollider;
    private bool m_inventory;
    [HideInInspector]
    public bool inInventory
    {
        get { return m_inventory; }
        protected set { m_inventory = value; }
    }
    private bool m_equipped { set; get; }
    public bool isEquipped
    {
        get { return m_equipped; }
        protected set { m_equipped = value; }
    }
    public bool canStack
    {
        get { return m_canStack; }
        protected set { m_canStack = value; }
    }
    private float m_sizeMod = 1f;

    /// <summary>
    /// These record the start, end and top of the most recent throw arc, and are used only to draw
    /// gizmos.
    /// </summary>
    Vector3 parabolaPoint1;
    Vector3 parabolaPoint2;
    Vector3 parabolaPoint3;


    [HideInInspector] public Rigidbody rBody { get; protected set; }
    [HideInInspector] public PlayerBase OwnerPB { get; protected set; }

    // The local player standing at the item picks it up with E into the first free slot of 0-4.
    private void OnTriggerStay(Collider other)
    {
        PlayerBase _pb = other.GetComponent<PlayerBase>();
        // Pickup needs all of these: the item is on the ground, the collider belongs to a local
        // PlayerBase that is not defeated, E went down this frame, and at least one slot is null
        // (IndexOf returns -1 when the inventory is full).
        if (inInventory || !_pb || _pb.IsNetworkPlayer() || _pb.Defeated || !Input.GetKeyDown(KeyCode.E) || _pb.Inventory.IndexOf(null) < 0)
            return;
        inInventory = true;
        OwnerPB = _pb;
        myOwner = _pb.gameObject;
        // Turning the trigger collider off stops further OnTriggerStay calls while the item is
        // held.
        sphereCollider.enabled = false;
        transform.parent = _pb.RightHand;
        transform.localPosition = Vector3.zero;
        transform.localEulerAngles = Vector3.zero;
        // The search is repeated here, and it finds the same slot as the check above because
        // nothing has changed between them.
        _pb.Inventory[_pb.Inventory.IndexOf(null)] = gameObject;
        if (itemType == ItemType.Potion)
            foreach (var part in GetComponent<PotionScript>().potionParts)
                part.SetActive(false);
        gameObject.SetActive(false);
        // Only an item that lands in the player's active slot is handed to SetActiveItem.
        if (_pb.Inventory[_pb.activeItemNum] == gameObject)
            _pb.SetActiveItem(gameObject);
    }

    public void Awake()
    {
        isEquipped = false;
        lastPos = transform.position;
        // The tilt uses whatever itemType is set when Awake runs.
        RotateByType();
        rBody = GetComponent<Rigidbody>();
        sphereCollider = gameObject.GetComponent<SphereCollider>();
        // The ground raycast only hits colliders on the Environment layer.
        layerMask = LayerMask.GetMask("Environment");
        
    }

    protected void Update()
    {
        if (!inInventory)
        {
            HandleOnGround();
        }
    }

    public void EnableSphereCollider()
    {
        sphereCollider.enabled = true;
    }

    private void RotateByType()
    {
        // Types other than Wand and Potion keep their current ItemRotation.
        switch (itemType)
        {
            case ItemType.Wand:
                ItemRotation = new Vector3(50f, 0f, 0f);
                break;
            case ItemType.Potion:
                ItemRotation = new Vector3(-45f, 0f, 0f);
                break;
        }
    }


    /// <summary>
    /// The arc is two straight lerps, not a curve: start to top (4 up plus 2 × direction), then top
    /// to end (4 × direction). Each leg lasts 0.375 s of unscaled time. For example, from the
    /// origin with direction (1,0,0), the top is (2,4,0) and the end is (4,0,0). A longer direction
    /// vector makes both distances longer.
    /// </summary>
    IEnumerator MoveParabola(Vector3 direction)
    {
        float timeInParabola = 0.75f;
        Vector3 positionStart = parabolaPoint1 = transform.position;
        Vector3 positionTop = parabolaPoint3 = transform.position + Vector3.up * 4 + direction * 2;
        Vector3 positionEnd = parabolaPoint2 = transform.position + direction * 4;
        float t = 0;
        // The loop stops once t reaches 1, so each leg ends at the last lerp before 1 rather than
        // exactly on its endpoint.
        while (t < 1f)
        {
            transform.position = Vector3.Lerp(positionStart, positionTop, t);
            yield return null;
            t += Time.unscaledDeltaTime / (timeInParabola / 2);
        }

        t = 0;
        while (t < 1f)
        {
            transform.position = Vector3.Lerp(positionTop, positionEnd, t);
            yield return null;
            t += Time.unscaledDeltaTime / (timeInParabola / 2);
        }
    }

    void OnDrawGizmos()
	{
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(parabolaPoint1, 0.2f);
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(parabolaPoint2, 0.2f);
        Gizmos.color = Color.green;
        Gizmos.DrawSphere(parabolaPoint3, 0.2f);
    }


    private void HandleOnGround()
    {
        float height = GetComponent<SphereCollider>().radius;

        // The ray starts one radius above the centre and is two radii long, so it reaches one
        // radius below the centre. On a hit, the centre is set 0.95 radius above the ground and
        // velocity is cleared.
        if (Physics.Raycast(transform.position + Vector3.up * height, Vector3.down, out var hit, height * 2, layerMask))
        {
            transform.position = hit.point + Vector3.up * (height * 0.95f);
            rBody.velocity = Vector3.zero;
        }
        else
        {
            rBody.AddForce(0, -12f, 0);
        }
        
        
        
        ScaleByType();
        UpdateRotation(Time.deltaTime);
    }

    private void UpdateRotation(float _rotFactor)
    {
        // Yaw grows by 45 degrees per second, which is about 0.75 degrees per frame at 60 fps.
        ItemRotation += new Vector3(0f, 45 * _rotFactor, 0);

        transform.localEulerAngles = ItemRotation;

    }
    

    private void ScaleByType()
    {
        switch(itemType)
        {
            case ItemType.Wand:
                m_sizeMod = 2.25f;
                break;
            case ItemType.Potion:
                m_sizeMod = 1f;
                break;
        }
        // Dividing local scale by world scale gives 1 / parent scale, so the world scale becomes
        // m_sizeMod. For example, with a parent scale of 0.5, a wand gets local 4.5 and world
        // 2.25. The sum uses only the x axis.
        if(transform.lossyScale != Vector3.one * m_sizeMod)
            transform.localScale = (transform.localScale.x / transform.lossyScale.x) * (Vector3.one * m_sizeMod);
    }

    public void AddForceToItem(float _forceMagnitude, Vector3 _direction)
    {
        if (!rBody)
        {
            // rBody is fetched here in case this runs before Awake has set it.
            rBody = GetComponent<Rigidbody>();
        }

        StartCoroutine(MoveParabola(_direction));
    }

    public void SetEquipped(bool _equipped)
    {
        isEquipped = _equipped;
    }

    public void HandleDrop()
    {
        inInventory = false;
        isEquipped = false;
        enabled = true;
        EnableSphereCollider();
        transform.parent = null;

        Debug.Log("No longer parent of player. Position at "
                         + this.transform.position.ToString());
        bool _isPotion = gameObject.GetComponent<ItemBase>().itemType == ItemType.Potion;
        //Override size mult
        m_sizeMod = _isPotion ? 1f : 2.25f;
        //Override rotation
        transform.localEulerAngles = _isPotion ? new Vector3(-45, 0, 0) : new Vector3(50, 0, 0);
        if (_isPotion)
        {
            foreach (var part in GetComponent<PotionScript>().potionParts)
            {
                part.SetActive(true);
            }
        }
        

        myOwner = null;

        // This shows the object again after pickup hid it.
        gameObject.SetActive(true);
    }
    [PunRPC]
    public void DropItem(int ownerID, int itemID, float forceMagnitude, Vector3 direction)
    {
        // The RPC runs on every copy of the view, and this check drops calls whose itemID is not
        // this item's ViewID.
        if (photonView.ViewID != itemID)
            return;
        var players = GameObject.FindGameObjectsWithTag("Player");
        foreach (var _player in players)
        {
            // The holder is matched by the actor number that owns its PhotonView.
            if (_player.GetComponent<PlayerBase>().photonView.Owner.ActorNumber == ownerID)
            {
                _player.GetComponent<PlayerBase>().DropItem(gameObject, forceMagnitude, direction);
                
                EnableSphereCollider();
            }
        }
    }
    [PunRPC]
    public void DropItemStack(int ownerID, int itemID, float forceMagnitude, Vector3 direction, int stack)
    {
        if (photonView.ViewID != itemID)
            return;
        var players = GameObject.FindGameObjectsWithTag("Player");
        foreach (var _player in players)
        {
            if (_player.GetComponent<PlayerBase>().photonView.Owner.ActorNumber == ownerID)
            {
                _player.GetComponent<PlayerBase>().DropItem(gameObject, forceMagnitude, direction);
                stackNumber = stack;
                // Only the master client destroys an empty stack. Other clients go on to re-enable
                // the collider and the potion parts.
                if (PhotonNetwork.IsMasterClient && stackNumber == 0)
                {
                    PhotonNetwork.Destroy(photonView);
                    return;
                }
                EnableSphereCollider();

                if (itemType == ItemType.Potion)
                {
                    foreach (var part in gameObject.GetComponent<PotionScript>().potionParts)
                    {
                        part.SetActive(true);
                    }
                }
            }
        }
    }
}
