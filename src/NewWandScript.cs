using System.Collections.Generic;
using BattleRoyale.Spells;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// A wand that casts its Spell. Each cast costs the owner the spell's mana cost at the wand's
/// rarity and sends one instance of the spell's prefab along the owner's aim. Online the cast goes
/// to every client: each flies its own copy, and only the hit player's client registers the hit.
/// Spent instances come back to the wand's cache and are fired again.
/// </summary>
public class NewWandScript : ItemBase
{
    [Header("Wand")]
    public Rarity Rarity;
    public Spell Spell;

    [Header("Spell Colors (from the spell's default colors)"), ReadOnly]
    public Color SpellColor1;
    [ReadOnly] public Color SpellColor2;
    [ReadOnly] public Color SpellColor3;
    [ReadOnly] public Color SpellColor4;

    [Tooltip("Mana held for the current cast, shown on the charge bar"), ReadOnly]
    public float ManaCharged;

    private List<GameObject> m_spellCache = new List<GameObject>();
    private bool m_charging = false;
    private int m_instanceCount = 0;

    new void Awake()
    {
        itemType = ItemType.Wand;
        base.Awake();

        if (!Spell)
            return;
        Color[] _colors = Spell.GetDefaultColors();
        SpellColor1 = _colors[0];
        SpellColor2 = _colors[1];
        SpellColor3 = _colors[2];
        SpellColor4 = _colors[3];
    }

    new void Update()
    {
        base.Update();

        // A charging spell gathers the wand's mana cost each second, up to its maximum charge and
        // the owner's mana.
        if (m_charging && OwnerPB)
            ManaCharged = Mathf.Min(Mathf.Min(ManaCharged + ManaCost() * Time.deltaTime, Spell.Stats.MaxChargeValue), OwnerPB.Mana);
    }

    /// <summary>
    /// The fire input was pressed: casts at once, or starts charging a spell that charges.
    /// </summary>
    public void FireWand()
    {
        if (!Spell || !OwnerPB || OwnerPB.Mana <= 0f)
            return;

        ManaCharged = ManaCost();
        if (Spell.Stats.ChargingBehavior == ChargingBehavior.ChargeAndRelease)
        {
            m_charging = true;
            return;
        }
        Cast();
    }

    /// <summary>
    /// The fire input was released (or cancelled by switching items): a charged spell is cast
    /// unless cancelled, and the charge empties.
    /// </summary>
    public void EndFireWand(bool _cancelled)
    {
        if (m_charging && !_cancelled)
            Cast();
        m_charging = false;
        ManaCharged = 0f;
    }

    /// <summary>
    /// Takes back a spent spell instance for a later cast.
    /// </summary>
    public void CacheSpellInstance(GameObject _spellInstance)
    {
        if (!_spellInstance || m_spellCache.Contains(_spellInstance) || _spellInstance.GetComponent<SpellBase>().forcePersistForTesting)
            return;

        _spellInstance.transform.parent = null;
        _spellInstance.SetActive(false);
        m_spellCache.Add(_spellInstance);
    }

    float ManaCost()
    {
        return Spell.Stats.Graph_ManaCost.Evaluate((int)Rarity / (float)(System.Enum.GetValues(typeof(Rarity)).Length - 1));
    }

    void Cast()
    {
        OwnerPB.ExpendMana(ManaCharged);

        if (PhotonNetwork.IsConnected && photonView)
        {
            PhotonDebugger.IncrementNumberOfMessages("fire wand");
            photonView.RPC("FireSpell", RpcTarget.All, OwnerPB.photonView.ViewID, transform.position, OwnerPB.MagicRay.direction, ManaCharged);
        }
        else FireSpell(OwnerPB.photonView.ViewID, transform.position, OwnerPB.MagicRay.direction, ManaCharged);
    }

    [PunRPC]
    public void FireSpell(int _ownerViewID, Vector3 _position, Vector3 _direction, float _manaCharge)
    {
        GameObject _instance;
        bool _reused = m_spellCache.Count > 0;
        if (_reused)
        {
            _instance = m_spellCache[0];
            m_spellCache.RemoveAt(0);
            _instance.transform.position = _position;
            _instance.transform.rotation = Quaternion.LookRotation(_direction);
            _instance.SetActive(true);
        }
        else
        {
            _instance = Instantiate(Spell.SpellPrefab, _position, Quaternion.LookRotation(_direction));
            // The spell's log lines read the instance ID after the underscore.
            _instance.name = Spell.Name + "_" + (++m_instanceCount);
        }

        SpellBase _spell = _instance.GetComponent<SpellBase>();
        _spell.Rarity = Rarity;
        _spell.ManaCharge = _manaCharge;
        _spell.SetSpellData(Spell.Stats);
        _spell.SetOwnerViewID(_ownerViewID);
        _spell.SetSourceWand(this);
        // A new instance sets its base values in Start; a reused one recomputes them for this
        // cast's rarity and charge.
        if (_reused)
            _spell.InitializeSpell();
        _spell.ResetInstance();

        if (Spell.wandFire)
            AudioSource.PlayClipAtPoint(Spell.wandFire, _position);
    }
}
