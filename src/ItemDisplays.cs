using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD row of inventory slots 0-4. Each slot's text shows how many drinks are left of the
/// potion stack held there; a slot whose item left is cleared.
/// </summary>
public class ItemDisplays : MonoBehaviour
{
    public static ItemDisplays itemDisplay;

    [Tooltip("The local player, set when the player starts"), ReadOnly]
    public PlayerBase playerBase;
    public Text[] slotTexts = new Text[5];

    void Awake()
    {
        itemDisplay = this;
    }

    public void UpdateAmount(PotionScript _potion)
    {
        PlayerBase _owner = _potion.OwnerPB ? _potion.OwnerPB : playerBase;
        int _slot = _owner ? _owner.Inventory.IndexOf(_potion.gameObject) : -1;
        if (_slot >= 0 && _slot < slotTexts.Length && slotTexts[_slot])
            slotTexts[_slot].text = _potion.stackNumber > 0 ? _potion.stackNumber.ToString() : "";
    }

    public void RemoveItem(int _slot)
    {
        if (_slot >= 0 && _slot < slotTexts.Length && slotTexts[_slot])
            slotTexts[_slot].text = "";
    }
}
