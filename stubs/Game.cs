// Stand-ins for the game's own types, in the global namespace as the game has them: only the fields and methods that
// src/ and the start use. They hold the game's data; nothing here plays.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    private void Awake()
    {
        instance = this;
        updateItemHashes();
    }

    // Not inlined, so that a caller always runs it with its patches.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
        m_StatusEffects = new List<StatusEffect>(other.m_StatusEffects);
        updateItemHashes();
    }

    private void updateItemHashes()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
            m_itemByHash[item.name.GetStableHashCode()] = item;
    }

    public GameObject GetItemPrefab(string name) => m_itemByHash.TryGetValue(name.GetStableHashCode(), out GameObject item) ? item : null;

    public StatusEffect GetStatusEffect(int nameHash) => m_StatusEffects.Find(effect => effect.name.GetStableHashCode() == nameHash);
}

public class ZNetScene : MonoBehaviour
{
    public List<GameObject> m_prefabs = new List<GameObject>();

    // The game registers its prefabs for the network here; plug-ins patch it to add their own first.
    private void Awake() { }
}

public static class StableHash
{
    // A hash of a string's characters that is the same in every run, unlike string.GetHashCode.
    public static int GetStableHashCode(this string text)
    {
        // This hash is a plain multiply-and-add over the characters, not the game's own algorithm,
        // so its values differ from the game's. They only have to agree with other hashes made by
        // this same method.
        int hash = 17;
        foreach (char c in text)
            hash = unchecked(hash * 31 + c);
        return hash;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();

        public class SharedData
        {
            public float m_food;
            public float m_foodStamina;
            public float m_foodEitr;
            public HitData.DamageTypes m_damages = new HitData.DamageTypes();
            public PieceTable m_buildPieces;
            public StatusEffect m_setStatusEffect;
        }
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount;
        public int m_amountPerLevel;
        public bool m_recover;
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount;
    public bool m_enabled;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class CraftingStation : MonoBehaviour { }

public class CookingStation : MonoBehaviour
{
    public List<ItemConversion> m_conversion = new List<ItemConversion>();

    public class ItemConversion
    {
        public ItemDrop m_from;
        public ItemDrop m_to;
        public float m_cookTime;
    }
}

public class StatusEffect : ScriptableObject { }

public class MonsterAI : MonoBehaviour
{
    public List<ItemDrop> m_consumeItems = new List<ItemDrop>();
}

public class Humanoid : MonoBehaviour
{
    public float m_health;
    public HitData.DamageModifiers m_damageModifiers = new HitData.DamageModifiers();
}

public class Tameable : MonoBehaviour
{
    public bool m_commandable;
    public bool m_startsTamed;
    public float m_fedDuration;
    public float m_tamingTime;
    public float m_unsummonDistance;
    public float m_unsummonOnOwnerLogoutSeconds;
    public Skills.SkillType m_levelUpOwnerSkill;
    public float m_levelUpFactor;
    public EffectList m_petEffect = new EffectList();
    public EffectList m_sootheEffect = new EffectList();
    public EffectList m_tamedEffect = new EffectList();
    public EffectList m_unSummonEffect = new EffectList();
}

public class EffectList { }

public class Skills
{
    public enum SkillType
    {
        None,
        BloodMagic
    }
}

public class CharacterDrop : MonoBehaviour
{
    public List<Drop> m_drops = new List<Drop>();

    public class Drop
    {
        public GameObject m_prefab;
        public int m_amountMin;
        public int m_amountMax;
        public float m_chance;
        public bool m_levelMultiplier;
    }
}

public class SpawnAbility : MonoBehaviour
{
    public GameObject[] m_spawnPrefab = new GameObject[0];
}

public class HitData
{
    public class DamageTypes
    {
        public float m_blunt;
        public float m_spirit;
    }

    public class DamageModifiers
    {
        public DamageModifier m_spirit;
    }

    public enum DamageModifier
    {
        Normal,
        Resistant,
        Weak,
        Immune
    }
}
