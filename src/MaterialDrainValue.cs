using System.Collections.Generic;
using UnityEngine;

public class MaterialDrainValue : MonoBehaviour
{
    /// <summary>
    /// Indexes count up in Start order across all instances and are used to sync grayscale between
    /// players. ResetCurrentMaterialIndex must run before objects start so the numbers match on
    /// every client.
    /// </summary>
    private static int        s_currentIndex;

    public enum DrainType {
        ColorChanger,
        Tinkercad,
        Llama
    };

    [Header("Debug")]
    [SerializeField]
    private bool enableDebugMessages;

    // -1 until Start, so a prefab asset or an object that never started matches no index.
    public int Index { get; private set; } = -1;
    
    [Range(0.0f, 1.0f)]
    private float             m_depletionPerc = 0; // At 1.0 it is fully drained

    private float             m_totalEnergy;       // The total energy the object is able to store                                     
    private float             m_objVolume;         // The volume of the object. Used to compute total energy                           

    private float             m_cubedRoot;         // The cubed root of the volume. Used in it's calculation for total energy   

    private Material[]        m_objMats = new Material[0]; // All materials on the object are stored in this array

    private Material[]        m_energyMats;        // Shared materials used to send the energy to be stored

    private List<Color>       m_objColors = new List<Color>(); // All the materials colors (none without a renderer)

    private DrainType         m_drainType;         // The type of drain the object is (Color Changer, Tinkercad, Llama)                

    private Build             m_buildScript;       // The build script of the player that is draining the object                       

    public bool IsDepleted { get { return m_depletionPerc >= 1.0f; } }

    void Start ()
    {
        Index = s_currentIndex++;

        if (GetComponent<Tinkercad>())       { m_drainType = DrainType.Tinkercad; }
        else if (GetComponent<ColorChanger>()) { m_drainType = DrainType.ColorChanger; }
        else if (GetComponent<Llama>())      { m_drainType = DrainType.Llama; }
        else                                 { m_drainType = DrainType.ColorChanger; }

        switch (m_drainType)
        {
            case DrainType.ColorChanger:     { ColorChangerSetUp(); }     break;
            case DrainType.Tinkercad:        { TinkerSetUp(); }           break;
            case DrainType.Llama:            { LlamaSetUp(); }            break;
        }
        
        GameObject buildManager = GameObject.FindGameObjectWithTag("Build Manager");
        
        if (!buildManager)            
        {
            if (enableDebugMessages) { Debug.Log("No Build Manager Found"); }
        }
        else
        {
            m_buildScript = buildManager.GetComponent<Build>();
        }
    }

    public static void ResetCurrentMaterialIndex()
    {
        s_currentIndex = 0;
    }

    public static MaterialDrainValue GetMaterialDrainValue(int _index)
    {
        // FindObjectsOfTypeAll also returns inactive objects, so a hidden drain object can still
        // be matched by index.
        MaterialDrainValue[] values = Resources.FindObjectsOfTypeAll<MaterialDrainValue>();

        for (int i = 0; i < values.Length; i++)
        {
            if (values[i].Index == _index)
                return values[i];
        }

        return null;
    }

    /// <summary>
    /// Tinkercad object SetUp. must be placed on an object with the TinkerCad script attached
    /// </summary>
    private void TinkerSetUp()
    {
        m_objMats = new Material[GetComponent<Tinkercad>().rends.Length];
        m_energyMats = new Material[GetComponent<Tinkercad>().rends.Length];
        m_objColors = new List<Color>();
        m_objColors.Clear();
        Vector3 objSize = Vector3.one;
        bool foundObjSize = false;

        
        for (int i = 0; i < GetComponent<Tinkercad>().rends.Length; i++)
        {
            m_objMats[i] = GetComponent<Tinkercad>().rends[i].material;
            m_energyMats[i] = GetComponent<Tinkercad>().rends[i].sharedMaterial;
            m_objColors.Add(GetComponent<Tinkercad>().totalColors[i]);

            if(!foundObjSize)
            {
                for (int j= 0; j < transform.childCount; j++)
                {
                    // GetChild(i) uses the renderer index as a child index, so rends must be no
                    // longer than the child count. The size comes from the first two children
                    // whose bounds are equal.
                    if (transform.GetChild(i) != transform.GetChild(j) && transform.GetChild(i).GetComponent<MeshRenderer>() && transform.GetChild(j).GetComponent<MeshRenderer>())
                    {
                        if (transform.GetChild(i).GetComponent<MeshRenderer>().bounds.size == transform.GetChild(j).GetComponent<MeshRenderer>().bounds.size)
                        {
                            objSize = transform.GetChild(i).GetComponent<MeshRenderer>().bounds.size;
                            foundObjSize = true;
                            break;
                        }
                    }
                }
            }
        }

        m_objVolume = (objSize.x) * (objSize.y) * (objSize.z);

        m_cubedRoot = Mathf.Pow(m_objVolume, 1 / 3f);

        // This is a quadratic in the cube root of the volume. A 1x1x1 object gives 0.041 + 0.877 -
        // 0.419, about 0.50 energy. Very small objects can give zero or negative energy.
        m_totalEnergy = (0.041267943f * Mathf.Pow(m_cubedRoot, 2)) + (0.87739235f * m_cubedRoot) - (0.41866028f);
    }

    /// <summary>
    /// Color Changer object SetUp. Must be places on an object with the ColorChanger script attached
    /// </summary>
    private void ColorChangerSetUp()
    {
        if (!GetComponent<MeshRenderer>())
            return;
        
        m_objMats = GetComponent<MeshRenderer>().materials;
        m_energyMats = GetComponent<MeshRenderer>().sharedMaterials;
        m_objColors = new List<Color>();
        m_objColors.Clear();
        int currentColor = 0;
        for (int i = 0; i < m_objMats.Length; i++)
        {
            // Every material is switched to the BattleRoyaleDefault shader so that the _Grayscale
            // property set in HandleDrain exists on it.
            if (m_objMats[i].shader != Shader.Find("Custom/BattleRoyaleDefault"))
            {
                m_objMats[i].shader = Shader.Find("Custom/BattleRoyaleDefault");
            }

            if (!GetComponent<ColorChanger>())
            {
                m_objColors.Add(m_objMats[i].color);
            }
            else
            {
                m_objColors.Add(GetComponent<ColorChanger>().totalColors[currentColor]);
            }
            currentColor++;
        }

        Vector3 objSize = GetComponent<MeshRenderer>().bounds.size;

        m_objVolume = (objSize.x) * (objSize.y) * (objSize.z);

        m_cubedRoot = Mathf.Pow(m_objVolume, 1 / 3f);

        m_totalEnergy = (0.041267943f * Mathf.Pow(m_cubedRoot, 2)) + (0.87739235f * m_cubedRoot) - (0.41866028f);
    }

    /// <summary>
    /// Llama object Setup. Must be placed on an object with the Llama script attached. note this computes differently
    /// than non llama objects
    /// </summary>
    private void LlamaSetUp()
    {
        m_objMats = GetComponent<MeshRenderer>().materials;
        m_energyMats = GetComponent<MeshRenderer>().sharedMaterials;
        m_objColors = new List<Color>();
        m_objColors.Clear();
        m_objColors.Add(GetComponent<MeshRenderer>().material.color);

        // Llamas hold a fixed 250 energy whatever their size, and drain three times faster than
        // other objects (15 per second instead of 5).
        m_totalEnergy = 250;
    }

    public bool TryDrain(PlayerBase _drainingPlayer)
    {
        // If the object is already depleted or the player cannot receive more energy return
        if (IsDepleted || (_drainingPlayer.gainedEnergy + _drainingPlayer.BuildEnergies.TotalEnergy() >= 500))
        {
            return false;
        }
     
        // The draining amount depends on weather or not the object is a llama or not
        float drainAmount = m_drainType == DrainType.Llama ? 15F : 5;
      
        // This is the share of total energy drained this frame. At 5 per second, 60 fps and a
        // total of 0.5, about 0.167 drains per frame, so the object empties in about 0.1 s. An
        // object too small to hold any energy empties at once.
        var drainPerc = m_totalEnergy > 0 ? (Time.deltaTime * drainAmount) / m_totalEnergy : 1f;

        if (enableDebugMessages) { Debug.Log("Energy drained this frame is " + drainPerc); }

        // Add to the GrayScale manager for multiplayer purposes
        if (m_buildScript)
        {
            m_buildScript.AddGrayScaleUpdate(Index, drainPerc);
        }
       
        // Add energy to the player
        _drainingPlayer.gainedEnergy += Time.deltaTime * drainAmount;
        
        // Just in case it goes negative. This happens through Llama object draining
        if(_drainingPlayer.gainedEnergy < 0) { _drainingPlayer.gainedEnergy = 0; }
        
        // Call the main drain handler
        HandleDrain(drainPerc);
        
        return true;
    }

    public void HandleDrain(float _drainPerc)
    {
        // Keep track of the drain percentage
        m_depletionPerc = (m_depletionPerc + _drainPerc) > 1.0f ? 1.0f : m_depletionPerc + _drainPerc;

        if (enableDebugMessages) { Debug.Log("Material is " + m_depletionPerc + " percent drained!"); }

        // Goes update the materials
        foreach (var mat in m_objMats)
        {
            if (mat)
            {
                mat.SetFloat("_Grayscale", m_depletionPerc);
            }
        }
    }

    public void FinalizeEnergyDrain(PlayerBase _receivingPlayer)
    {
        // Divides the energy of the object by the number of colors contained by the object
        _receivingPlayer.gainedEnergy /= m_objColors.Count;

        // Store the number of energies in the player energy list
        int numEnergiesInList = _receivingPlayer.BuildEnergies.list.Count;

        // No object has been drained yet
        if (numEnergiesInList == 0)
        {
            // Populate the list with the colors of the object
            foreach (var color in m_objColors)
            {
                _receivingPlayer.BuildEnergies.list.Add(new Energy(color, _receivingPlayer.gainedEnergy));
            }
        }
        // Some energy types exists
        if (numEnergiesInList > 0)
        {
            // Criss-cross through the objects colors and compare them to the existing colors in the player energy list
            for (int i = 0; i < m_objColors.Count; i++)
            {
                bool colorMatched = false;
                // Only entries that existed before this call are compared, so colours added inside
                // this loop are never merged with each other.
                for (int j = 0; j < numEnergiesInList; j++)
                {
                    // If the colors match, add them
                    if (_receivingPlayer.BuildEnergies.list[j].color == m_objColors[i])
                    {
                        _receivingPlayer.BuildEnergies.list[j].AddEnergy(_receivingPlayer.gainedEnergy);
                        colorMatched = true;
                        break;
                    }
                }

                // If there is no matching color in the player energy list, just add it
                if (!colorMatched)
                {
                    _receivingPlayer.BuildEnergies.list.Add(new Energy(m_objColors[i], _receivingPlayer.gainedEnergy));
                }

            } // for (int i = 0; i < m_objColors.Count; i++)
        } // if (numEnergiesInList > 0)

        // Reset the gained energy field in the player base
        _receivingPlayer.gainedEnergy = 0;
    }
}
