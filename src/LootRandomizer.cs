/*
 * Collects every loot chest under this object, numbers and hides them all, then reseeds Unity's
 * random generator through GameGenerator and shows a random subset.
 */
using System.Collections.Generic;
using UnityEngine;

public class LootRandomizer : MonoBehaviour
{
    public List<GameObject> LootChests;

    /// <summary>
    /// Static, so numbering continues across every LootRandomizer and is never reset here.
    /// </summary>
    public static int CurrentChestIndex = 0;

    void Start()
    {
        LootChests = new List<GameObject>();
        LootChests.Clear();
        ValidateChests(this.transform);
        GameGenerator.SetRandomToOldSeed();
        RandomizeLootChests();
    }

    private void ValidateChests(Transform source)
    {
        // A chest's own children are not searched.
        foreach(Transform child in source)
        {
            if(child.GetComponent<LootChestScript>())
            {
                child.GetComponent<LootChestScript>().chestIndex = CurrentChestIndex;
                CurrentChestIndex++;
                child.gameObject.SetActive(false);
                LootChests.Add(child.gameObject);
                continue;
            }

            if(child.childCount > 0)
            {
                ValidateChests(child);
                continue;
            }
        }
    }

    private void RandomizeLootChests()
    {
        // The integer Range excludes its top, so 5 to 15 chests are chosen; with fewer than seven
        // chests, all are shown.
        int lootChestCount = Random.Range(5, 16);
        if(LootChests.Count >= 7)
        {
            for(int i = 0; i < lootChestCount; i++)
            {
                int index = Random.Range(0, LootChests.Count);
                LootChests[index].SetActive(true);
                // Removing each picked chest keeps picks distinct; the list ends holding only the
                // hidden ones.
                LootChests.Remove(LootChests[index]);

                if(LootChests.Count == 0)
                {
                    break;
                }
            }
        }
        else
        {
            for (int i = 0; i < LootChests.Count; i++)
            {
                LootChests[i].SetActive(true);
            }
        }
    }
}
