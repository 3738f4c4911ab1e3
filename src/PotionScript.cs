using UnityEngine;

/// <summary>
/// A health potion. Drinking one takes a stack and heals by potion.value; potions stack, and the
/// last stack drunk leaves the inventory. Its potionParts are the pieces shown while it lies on
/// the ground.
/// </summary>
public class PotionScript : ItemBase
{
    [System.Serializable]
    public class Potion
    {
        [Tooltip("Health restored by one drink")]
        public float value = 25f;
    }

    public Potion potion = new Potion();
    public GameObject[] potionParts = new GameObject[0];

    new void Awake()
    {
        itemType = ItemType.Potion;
        canStack = true;
        // A potion found on its own is one drink.
        if (stackNumber < 1)
            stackNumber = 1;
        base.Awake();
    }
}
