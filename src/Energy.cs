/*
 * Tracks stored energy as entries tagged with a material or a color, and keeps them in an
 * EnergyList that can sum them, test them against a threshold and spend an amount by emptying
 * entries from the end of the list backwards.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Energy
{    
    [ReadOnly] public Material material;
    [ReadOnly] public Color color;
    [ReadOnly] public float amount;

    public Energy(Material mat, Color col, float val)
    {
        material = mat;
        amount = val;
        color = col;
    }

    /// <summary>
    /// Leaves color at its default, all zero, so such an entry never matches a real color by
    /// equality.
    /// </summary>
    public Energy(Material mat, float val)
    {
        material = mat;
        amount = val;
    }

    /// <summary>
    /// Leaves material null.
    /// </summary>
    public Energy(Color col, float val)
    {
        color = col;
        amount = val;
    }

    public void AddEnergy(float val)
    {
        amount += val;
    }

    public void SubtractEnergy(float val)
    {
        amount -= val;
    }
};

[System.Serializable]
public class EnergyList
{
    [ReadOnly] public List<Energy> list;

    public float TotalEnergy()
    {
        float total = 0.0f;
        for (int i = 0; i < list.Count; i++)
        {
            total += list[i].amount;
        }
        return total;
    }

    /// <summary>
    /// Stops once the running sum strictly exceeds required, so a total exactly equal to required
    /// returns false.
    /// </summary>
    public bool HasEnoughEnergy(float required)
    {
        float total = 0.0f;
        for (int i = 0; i < list.Count; i++)
        {
            total += list[i].amount;
            if (total > required)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Spends from the last entry backwards: with amounts [3, 4] and val 5, the 4 is emptied and
    /// removed with 1 left over, then the 3 drops to 2. If val exceeds the total, the list empties
    /// and the rest is dropped.
    /// </summary>
    public void SubtractFromList(float val)
    {
        for (int i = list.Count - 1; i >= 0; i--)
        {
            if (list[i].amount > val)
            {
                list[i].SubtractEnergy(val);
                val = 0;
                if (list[i].amount <= 0)
                    list.RemoveAt(i);
                return;
            }
            else
            {
                float diff = val - list[i].amount;
                list[i].SubtractEnergy(list[i].amount);
                val = diff;
                list.RemoveAt(i);
            }
        }
    }
};
