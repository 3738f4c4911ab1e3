using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using Xunit;

public class LootTests : PlayerScene
{
    readonly GameGenerator generator;
    readonly GameObject level;

    public LootTests()
    {
        var gen = Make("Game Generator", typeof(PhotonView), typeof(GameGenerator));
        gen.tag = "Game Generator";
        generator = gen.GetComponent<GameGenerator>();
        for (int i = 0; i < 4; i++) generator.potions.Add(Prefab<PotionScript>("Potion " + i, p => { }));
        level = Make("Level", typeof(LootRandomizer));
        level.tag = "Environment";
        level.transform.position = new Vector3(0, 0, 10);
    }

    // Item prefabs as the Wands and Potions folders hold them.
    static GameObject Prefab<T>(string name, System.Action<T> setup) where T : ItemBase
    {
        var item = Ground<T>(name, Vector3.zero, i => { i.gameObject.AddComponent<PhotonView>(); setup(i); });
        EngineHost.RegisterResource((typeof(T) == typeof(PotionScript) ? "Potions/" : "Wands/") + name, item.gameObject);
        return EngineHost.MakePrefab(item.gameObject);
    }

    // counts: how many wands of each rarity, Basic first.
    void Wands(params int[] counts)
    {
        for (int r = 0; r < 5; r++)
            for (int i = 0; i < counts[r]; i++)
                generator.generator.wands.Add(Prefab<NewWandScript>((Rarity)r + " Wand " + i, w => w.Rarity = (Rarity)r));
    }

    // A chest as a level prefab holds it, waking when the level is placed.
    LootChestScript Chest(Transform parent, int items = 3, bool gold = false, Vector3 at = default(Vector3))
    {
        var go = new GameObject("Chest");
        go.SetActive(false);
        go.tag = "LootChest";
        go.transform.position = at;
        go.transform.parent = parent;
        go.AddComponent<Animator>();
        go.AddComponent<BoxCollider>();
        var chest = go.AddComponent<LootChestScript>();
        chest.totalItems = items;
        chest.guaranteeGoldItem = gold;
        go.SetActive(true);
        return chest;
    }

    // The bearing of a point from the chest, degrees clockwise from its forward (+z).
    static float Bearing(Vector3 offset) { return (float)(System.Math.Atan2(offset.x, offset.z) * 180 / System.Math.PI); }

    static Rarity RarityOf(GameObject item) { return item.GetComponent<NewWandScript>().Rarity; }

    void Open(LootChestScript chest)
    {
        EngineHost.HoldKey(KeyCode.E);
        chest.gameObject.SendMessage("OnTriggerStay", player.GetComponent<Collider>());
        Frames(1);
        EngineHost.ReleaseKey(KeyCode.E);
    }

    // A chest under a level fills from the generator's wands (gold guaranteed); pressing E at
    // it throws the items out in a fan, where they spin, take their size and settle on the ground,
    // and the player can pick them up.
    [Fact]
    public void OpenedChestThrowsItsItemsOutToSettleOnTheGround()
    {
        Wands(3, 3, 3, 3, 1);
        var chest = Chest(level.transform, 3, true, new Vector3(0, 0, 10));
        Frames(1);
        Assert.Equal(3, chest.chestItems.Count);
        Assert.Equal(Rarity.Extraordinary, RarityOf(chest.chestItems[0]));
        Assert.Equal(3, chest.chestItems.Distinct().Count());

        chest.gameObject.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
        Assert.Same(chest.gameObject, player.ItemUI.lootChestDisplay);   // the open prompt
        Open(chest);
        Assert.Contains("OpenChest", chest.GetComponent<Animator>().triggers);
        Assert.Null(player.ItemUI.lootChestDisplay);
        for (int f = 0; f < 100; f++)   // the host's physics: loose bodies move by their velocity
        {
            foreach (var item in Object.FindObjectsOfType<Rigidbody>()) item.transform.position += item.velocity * 0.02f;
            Frames(1);
        }
        var items = Object.FindObjectsOfType<ItemBase>().OrderBy(i => Bearing(i.transform.position - chest.transform.position)).ToArray();
        Assert.Equal(chest.chestItems.Select(i => i.name + "(Clone)"), items.Select(i => i.name));
        for (int i = 0; i < 3; i++)
        {
            Vector3 offset = items[i].transform.position - chest.transform.position;
            Assert.Equal(i * 45 - 72, Bearing(offset), 1);
            Assert.InRange(new Vector3(offset.x, 0, offset.z).magnitude, 3.8f, 4f);   // the throw's last frame lands just short of 4
            Assert.Equal(0.475f, items[i].transform.position.y, 2);   // resting on the ground
            Assert.Equal(items[i] is NewWandScript ? 2.25f : 1f, items[i].transform.lossyScale.x, 2);
        }
        float spin = items[0].transform.localEulerAngles.y;
        Frames(10);
        Assert.Equal(9f, (items[0].transform.localEulerAngles.y - spin + 360) % 360, 1);   // 45 degrees a second

        Open(chest);   // an opened chest stays empty
        Frames(1);
        Assert.Equal(3, Object.FindObjectsOfType<ItemBase>().Length);
        player.transform.position = items[0].transform.position;
        PickUp(items[0]);
        Assert.Same(items[0].gameObject, player.Inventory[0]);
        Assert.Empty(exceptions);
    }

    [Theory]
    [InlineData(false, 0, 0, 0, 0, 5)]   // empty tiers fall through to the ones above
    [InlineData(false, 2, 0, 0, 0, 0)]   // a roll above every filled tier ends the chest short
    [InlineData(true, 1, 1, 1, 1, 2)]    // one gold wand first, and no second one
    [InlineData(true, 3, 3, 3, 3, 0)]    // no gold to guarantee
    public void ChestContentsFollowTheRarityBands(bool gold, int basic, int normal, int unique, int super, int extraordinary)
    {
        Wands(basic, normal, unique, super, extraordinary);
        var chest = Chest(level.transform, 4, gold);
        var wands = chest.chestItems.Where(i => i.GetComponent<NewWandScript>()).ToList();
        Assert.InRange(chest.chestItems.Count, 0, 4);
        Assert.Equal(wands.Count, wands.Distinct().Count());   // a wand is drawn once
        Assert.All(chest.chestItems.Except(wands), p => Assert.Contains(p, generator.potions));
        if (basic + normal + unique + super == 0) Assert.Equal(4, chest.chestItems.Count);
        if (basic == 2) Assert.All(chest.chestItems, i => Assert.Equal(Rarity.Basic, RarityOf(i)));
        Assert.Equal(gold && extraordinary > 0 ? 1 : 0, wands.Count(w => RarityOf(w) == Rarity.Extraordinary && gold));
        if (gold && extraordinary > 0) Assert.Equal(Rarity.Extraordinary, RarityOf(chest.chestItems[0]));
    }

    [Theory]
    [InlineData("level", true)]
    [InlineData("room of a level", true)]
    [InlineData("scene root near a level", true)]   // joins the nearest level
    [InlineData("scene root", false)]
    [InlineData("tutorial root", true)]
    public void OnlyChestsUnderALevelHoldLoot(string place, bool loot)
    {
        Wands(2, 2, 2, 2, 2);
        if (place == "tutorial root") EngineHost.SetBuildScenes("Tutorial Island");
        if (place != "scene root near a level") level.tag = "Untagged";
        Transform parent = place == "level" ? level.transform : null;
        if (place == "room of a level") { parent = new GameObject("Room").transform; parent.parent = level.transform; }
        var chest = Chest(parent);
        Assert.Equal(loot, chest.chestItems.Count > 0);
        Assert.Equal(!loot, errors.Any(e => e.Contains("chest is not a child of a Level Prefab")));
        if (place == "scene root near a level") Assert.Same(level.transform, chest.transform.parent);
    }

    [Fact]
    public void MasterOpeningAChestSpawnsItsItemsForTheRoom()
    {
        Wands(1, 1, 1, 1, 1);
        var chest = Chest(level.transform, 2, true);
        Frames(1);
        PhotonNetwork.ConnectUsingSettings();
        PhotonNetwork.CreateRoom("match");
        PhotonStandIn.SeatPlayer(new Player(2, "bob"));
        Open(chest);
        var sent = PhotonStandIn.SentRpcs.Select(r => r.Method + " " + r.Target).ToList();
        Assert.Equal(new[] { "ChestOpened AllBuffered", "ForceItemsOutOfChest OthersBuffered" }, sent);
        var ids = (int[])PhotonStandIn.SentRpcs[1].Args[1];
        Assert.Equal(chest.chestItems.Select(i => i.name + "(Clone)"), ids.Select(id => PhotonView.Find(id).name));
        Assert.All(ids, id => Assert.Null(PhotonView.Find(id).Owner));   // room objects
    }
}
