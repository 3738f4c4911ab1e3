/*
 * Builds a scene around one local player, records every Exception and Error the engine logs, and
 * drives the player only through the engine host: held keys and buttons, axis values, frame steps
 * and run time. Items are made inactive, set up, then woken, so their fields are in place before
 * they start. Pick-ups stand in for physics by sending OnTriggerStay with the player's
 * CharacterController while E is held. Each test then checks position, inventory, equipped item,
 * health, mana and HUD text after a fixed span of time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The island as its scene holds it around one local player: the ground, the main camera, the HUD
/// the player looks up by tag, the inventory slots, and the player itself.
/// </summary>
public abstract class PlayerScene : World
{
    protected readonly PlayerBase player;
    protected readonly ItemDisplays displays;
    /// <summary>
    /// Filled by the log handler in the constructor; tests check that exceptions stays empty, and
    /// LootTests reads errors.
    /// </summary>
    protected readonly List<string> exceptions = new List<string>(), errors = new List<string>();

    protected PlayerScene()
    {
        // Attached before anything is built, so messages logged while the scene objects and player
        // wake are caught too; other log types are dropped.
        Application.logMessageReceived += (msg, trace, type) => { if (type == LogType.Exception) exceptions.Add(msg); if (type == LogType.Error) errors.Add(msg); };
        var ground = Make("Ground", typeof(BoxCollider));
        ground.layer = LayerMask.NameToLayer("Environment");
        // A unit-high box centred at y = -0.5 has its top face at y = 0, the plane items and the
        // player stand on.
        ground.transform.position = new Vector3(0, -0.5f, 0);
        ground.transform.localScale = new Vector3(200, 1, 200);
        var cam = Make("Main Camera", typeof(Camera), typeof(AudioManager));
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 1.5f, -4);
        // Each object's name matches its tag, so the HUD can be found by tag; Tagged reads the
        // Text ones.
        foreach (var tag in new[] { "Selection Border", "Health Bar", "Mana Bar", "Charge Bar", "Energy Bar" }) Make(tag, typeof(RectTransform)).tag = tag;
        foreach (var tag in new[] { "Health Text", "Mana Text", "Energy Text" }) Make(tag, typeof(Text)).tag = tag;
        Make("Camera Pivot").tag = "Camera Pivot";
        Make("Pause Menu", typeof(PauseAndQuit)).tag = "Pause Menu";
        Make("Item UI", typeof(ItemUI)).tag = "Item UI";
        Make("HitMarker", typeof(HitMarker)).tag = "HitMarker";
        displays = Make("Item Displays", typeof(ItemDisplays)).GetComponent<ItemDisplays>();
        // Five slot texts, indexes 0 to 4, one for each inventory slot before the build wand.
        for (int i = 0; i < 5; i++) displays.slotTexts[i] = Make("Slot " + i, typeof(Text)).GetComponent<Text>();
        // Made last, so every tagged HUD object already exists when MakePlayer wakes the player;
        // it starts at y = 1.
        player = MakePlayer("Player", Vector3.up);
    }

    /// <summary>An item lying on the ground; set its fields in `setup` before it wakes.</summary>
    protected static T Ground<T>(string name, Vector3 at, System.Action<T> setup = null) where T : ItemBase
    {
        var go = new GameObject(name);
        // Inactive while the component is added, so setup runs before the component's Awake and
        // OnEnable, which wait for SetActive(true).
        go.SetActive(false);
        go.transform.position = at;
        var item = go.AddComponent<T>();
        setup?.Invoke(item);
        go.SetActive(true);
        return item;
    }

    protected static void Press(KeyCode key)
    {
        // The key is held for one frame and released for one more, so the next step starts with no
        // key down.
        EngineHost.HoldKey(key);
        Frames(1);
        EngineHost.ReleaseKey(key);
        Frames(1);
    }

    /// <summary>The player stands in the item's trigger and presses E.</summary>
    protected void PickUp(ItemBase item, PlayerBase who = null)
    {
        EngineHost.HoldKey(KeyCode.E);
        // `who` defaults to the scene's player; the message stands in for the trigger contact
        // physics would send.
        item.gameObject.SendMessage("OnTriggerStay", (who ?? player).GetComponent<CharacterController>());
        Frames(1);
        EngineHost.ReleaseKey(KeyCode.E);
        Frames(1);
    }

    /// <summary>
    /// Throws if no object carries the tag or it has no Text.
    /// </summary>
    protected static string Tagged(string tag) { return GameObject.FindGameObjectWithTag(tag).GetComponent<Text>().text; }
}

public class PlayerTests : PlayerScene
{
    // The mouse is captured, the player sprints, picks a wand and a potion up, switches to the
    // potion and drinks it, then drops the wand.
    [Fact]
    public void PlayerMovesPicksUpDrinksAndDrops()
    {
        var wand = Ground<NewWandScript>("Wand", new Vector3(0, 0.5f, 1));
        var potion = Ground<PotionScript>("Potion", new Vector3(1, 0.5f, 0));
        Frames(1);
        // Most tests press LeftAlt first to capture the mouse before any other input.
        Press(KeyCode.LeftAlt);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        EngineHost.SetAxis("Vertical", 1);
        EngineHost.HoldKey(KeyCode.LeftShift);
        // Ten frames at the default 0.02 s step make the 0.2 s.
        Frames(10);
        EngineHost.SetAxis("Vertical", 0);
        EngineHost.ReleaseKey(KeyCode.LeftShift);
        Assert.Equal(3f, player.transform.position.z, 2);   // 15 per second for 0.2 s

        PickUp(wand);
        PickUp(potion);
        // Six entries: five item slots, then the build wand at index 5; the first pick-up takes
        // slot 0 and is equipped.
        Assert.Equal(new[] { wand.gameObject, potion.gameObject, null, null, null, player.BuildWand }, player.Inventory);
        Assert.Same(wand.gameObject, player.EquippedItem);
        Assert.Same(player.RightHand, wand.transform.parent);
        Assert.True(wand.inInventory);
        Assert.Same(player, wand.OwnerPB);

        // Alpha2 selects index 1; the wand it leaves is deactivated, not dropped.
        Press(KeyCode.Alpha2);
        Assert.Same(potion.gameObject, player.EquippedItem);
        Assert.False(wand.gameObject.activeSelf);
        player.Health = 50;
        Press(KeyCode.H);
        Assert.True(player.Drinking);
        EngineHost.RunSeconds(1);
        Assert.Equal(75, player.Health);
        Assert.Equal("75 / 100", Tagged("Health Text"));
        Assert.Null(player.Inventory[1]);
        // A destroyed Unity object compares as false, so the last stack leaves the scene after the
        // drink.
        Assert.False(potion);

        Press(KeyCode.Alpha1);
        // Dropping unparents the wand, clears its slot and makes it active again.
        Press(KeyCode.F);
        Assert.Null(player.Inventory[0]);
        Assert.Null(player.EquippedItem);
        Assert.False(wand.inInventory);
        Assert.Null(wand.transform.parent);
        Assert.True(wand.gameObject.activeSelf);
        Assert.Empty(exceptions);
    }

    /// <summary>
    /// Alpha n selects index n - 1; a wheel step moves one slot, wrapping from 0 to 4 upward.
    /// </summary>
    [Theory]
    [InlineData(KeyCode.Alpha3, 0f, 2)]
    [InlineData(KeyCode.Alpha5, 0f, 4)]
    [InlineData(KeyCode.None, -0.1f, 1)]  // wheel down: the next slot
    [InlineData(KeyCode.None, 0.1f, 4)]   // wheel up from the first slot wraps to the last
    public void SlotsSwitchByNumberKeysAndWheel(KeyCode key, float wheel, int slot)
    {
        var potion = Ground<PotionScript>("Potion", Vector3.zero);
        Frames(1);
        Press(KeyCode.LeftAlt);
        PickUp(potion);
        if (key != KeyCode.None) Press(key);
        // The wheel value lasts one frame and is then zeroed, so it moves just one slot.
        EngineHost.SetAxis("Mouse ScrollWheel", wheel);
        Frames(1);
        EngineHost.SetAxis("Mouse ScrollWheel", 0);
        Assert.Equal(slot, player.activeItemNum);
        Assert.Null(player.EquippedItem);   // the potion stays in slot 0
        Assert.False(potion.gameObject.activeSelf);
    }

    [Fact]
    public void QTogglesBuildModeAndBackToTheLastSlot()
    {
        var wand = Ground<NewWandScript>("Wand", Vector3.zero);
        Frames(1);
        Press(KeyCode.LeftAlt);
        PickUp(wand);
        Press(KeyCode.Q);
        Assert.True(player.Building);
        Assert.Same(player.BuildWand, player.EquippedItem);
        Assert.True(player.BuildWand.GetComponent<MeshRenderer>().enabled);
        Assert.False(wand.gameObject.activeSelf);
        Press(KeyCode.F);   // nothing is dropped in build mode
        Assert.Same(wand.gameObject, player.Inventory[0]);
        Press(KeyCode.Q);
        Assert.False(player.Building);
        Assert.Same(wand.gameObject, player.EquippedItem);
        Assert.False(player.BuildWand.GetComponent<MeshRenderer>().enabled);
        // Alpha2 picks an empty slot, so this time build mode is entered with nothing in hand.
        Press(KeyCode.Alpha2);
        Press(KeyCode.Q);
        player.DoDamage(500);   // defeated while building: the wand still falls out
        Assert.Null(wand.transform.parent);
    }

    [Theory]
    [InlineData("no key")]
    [InlineData("full")]
    [InlineData("defeated")]
    public void ItemsStayOnTheGroundWhenThePlayerCannotTakeThem(string why)
    {
        var wand = Ground<NewWandScript>("Wand", Vector3.zero);
        Frames(1);
        // Five potions fill every item slot, leaving no room for the wand.
        if (why == "full") for (int i = 0; i < 5; i++) PickUp(Ground<PotionScript>("Potion", Vector3.zero));
        if (why == "defeated") player.DoDamage(500);
        // The trigger is entered with E not held.
        if (why == "no key") wand.gameObject.SendMessage("OnTriggerStay", player.GetComponent<CharacterController>());
        else PickUp(wand);
        Assert.False(wand.inInventory);
        Assert.DoesNotContain(wand.gameObject, player.Inventory);
        Assert.Null(wand.transform.parent);
    }

    [Fact]
    public void APotionInHandHidesItsGroundPiecesUntilDropped()
    {
        // The cork is made in setup, so the potion knows its pieces when it wakes.
        var potion = Ground<PotionScript>("Potion", Vector3.zero, p => p.potionParts = new[] { Child(p.gameObject, "Cork") });
        Frames(1);
        Press(KeyCode.LeftAlt);
        PickUp(potion);
        Assert.True(potion.gameObject.activeInHierarchy);
        Assert.False(potion.potionParts[0].activeSelf);
        Press(KeyCode.F);
        Assert.True(potion.potionParts[0].activeInHierarchy);
    }

    [Theory]
    [InlineData(50f, 2, 75f, "1")]     // a stack is left in hand
    [InlineData(90f, 1, 100f, "")]     // healing stops at 100; the last drink leaves the slot
    [InlineData(100f, 1, 100f, null)]  // no drinking at full health
    public void DrinkingTakesAStackAndHeals(float health, int stacks, float healed, string amount)
    {
        var potion = Ground<PotionScript>("Potion", Vector3.zero, p => p.stackNumber = stacks);
        Frames(1);
        Press(KeyCode.LeftAlt);
        PickUp(potion);
        player.Health = health;
        EngineHost.HoldButton("Fire1");
        // Fire1 is held a little over the one second a drink takes.
        EngineHost.RunSeconds(1.1f);
        Assert.Equal(healed, player.Health);
        Assert.Equal(amount ?? "", displays.slotTexts[0].text);
        // A destroyed potion counts as 0 stacks: with 90 health and 1 stack, 1 - 1 = 0.
        Assert.Equal(stacks - (amount == null ? 0 : 1), potion ? potion.stackNumber : 0);
        // The potion stays in slot 0 only if a stack is left or nothing was drunk.
        Assert.Equal(stacks > 1 || amount == null, potion && player.Inventory[0] == potion.gameObject);
    }

    [Theory]
    [InlineData(0f, 5.25f, 20f)]     // a new player starts burnt out for 3 s, then 0.25 s of cooldown and 10 per second
    [InlineData(20f, 1.25f, 40f)]    // spending: 0.25 s without regeneration, then 10 per second
    [InlineData(60f, 2.9f, 0f)]      // spending everything burns out
    public void ManaRegeneratesAndBurnsOut(float spend, float seconds, float mana)
    {
        // Mana is set to 50 so what is left is known: spending 20 leaves 30, then 0.25 s without
        // regeneration and 1 s at 10 per second gives 40; a new player at 0 gives 5.25 - 3 - 0.25
        // = 2 s, or 20.
        if (spend > 0) { player.Mana = 50; player.ExpendMana(spend); }
        EngineHost.RunSeconds(seconds);
        Assert.InRange(player.Mana, mana - 0.5f, mana + 0.5f);
        // The HUD shows mana rounded to the nearest whole number.
        Assert.Equal(Mathf.RoundToInt(player.Mana) + " / 100", Tagged("Mana Text"));
    }

    [Theory]
    [InlineData(42.1f, "43 / 100", 105.25f)]  // health is rounded up
    [InlineData(-5f, "0 / 100", -12.5f)]
    public void HudShowsHealthAndEnergy(float health, string text, float barWidth)
    {
        player.Health = health;
        // One energy of 250 fills half of the 500 the HUD shows.
        player.BuildEnergies.list.Add(new Energy(Color.red, 250));
        Frames(1);
        Assert.Equal(text, Tagged("Health Text"));
        // The bar is 2.5 wide per point of health, unclamped: 42.1 gives 105.25 and -5 gives
        // -12.5, though the text stops at 0.
        Assert.Equal(barWidth, GameObject.FindGameObjectWithTag("Health Bar").GetComponent<RectTransform>().sizeDelta.x, 2);
        Assert.Equal("250 / 500", Tagged("Energy Text"));
    }

    [Theory]
    [InlineData(1f)]                    // no slow
    [InlineData(0.75f, 0.1f)]           // a slow counts for at least 25%
    [InlineData(0.25f, 0.5f, 0.5f)]     // slows stack on what is left: 50% then 50% of the rest
    [InlineData(0f, 1.5f)]              // clamped to a full stop
    public void SlowsStackOnTheRemainingSpeed(float factor, params float[] slows)
    {
        Frames(1);
        Press(KeyCode.LeftAlt);
        foreach (float s in slows) player.AddSlow(s);
        float z = player.transform.position.z;
        EngineHost.SetAxis("Vertical", 1);
        Frames(10);
        // Walking runs 8 units a second for 0.2 s, or 1.6 scaled by what the slows leave: 0.1
        // counts as 0.25, leaving 0.75; 0.5 twice leaves 0.25; 1.5 is clamped to a full stop.
        Assert.Equal(8f * 0.2f * factor, player.transform.position.z - z, 2);
    }
}
