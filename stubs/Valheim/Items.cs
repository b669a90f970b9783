// Stand-in for the game's items, inventory, object database and build pieces, written from the
// plug-in's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public int m_stack = 1;
        public int m_quality = 1;
        public SharedData m_shared = new SharedData();
        [NonSerialized]
        public GameObject m_dropPrefab;

        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[0] : null;

        public ItemData Clone() => (ItemData)MemberwiseClone();

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public float m_weight = 1f;
            public int m_maxStackSize = 1;
            public Sprite[] m_icons = new Sprite[0];
            public PieceTable m_buildPieces;
        }
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
    private readonly int m_width;
    private readonly int m_height;

    public Inventory(int width, int height)
    {
        m_width = width;
        m_height = height;
    }

    public int GetWidth() => m_width;

    public int GetHeight() => m_height;

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public float GetTotalWeight() => m_inventory.Sum(i => i.m_shared.m_weight * i.m_stack);

    // All or nothing: fills the partial stacks of the same item first, then free slots.
    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (drop == null || amount <= 0) return false;
        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
        int maxStack = Math.Max(1, shared.m_maxStackSize);
        List<ItemDrop.ItemData> partial = m_inventory.Where(i => i.m_shared.m_name == shared.m_name && i.m_stack < maxStack).ToList();
        // Free slots here are width times height less the number of stacks, since this stub keeps
        // no grid positions, while the game places each item at its own grid slot.
        int freeSlots = m_width * m_height - m_inventory.Count;
        if (partial.Sum(i => maxStack - i.m_stack) + freeSlots * maxStack < amount) return false;

        foreach (ItemDrop.ItemData item in partial)
        {
            int add = Math.Min(amount, maxStack - item.m_stack);
            item.m_stack += add;
            amount -= add;
        }
        while (amount > 0)
        {
            ItemDrop.ItemData item = drop.m_itemData.Clone();
            item.m_stack = Math.Min(amount, maxStack);
            item.m_dropPrefab = prefab;
            m_inventory.Add(item);
            amount -= item.m_stack;
        }
        return true;
    }

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        return Matching(name, quality).Sum(i => i.m_stack);
    }

    // Items of this shared name, of the given quality (any when negative).
    private IEnumerable<ItemDrop.ItemData> Matching(string name, int quality) =>
        m_inventory.Where(i => i.m_shared.m_name == name && (quality < 0 || i.m_quality == quality));

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (ItemDrop.ItemData item in Matching(name, itemQuality).ToList())
        {
            if (amount <= 0) break;
            int take = Math.Min(amount, item.m_stack);
            item.m_stack -= take;
            amount -= take;
            if (item.m_stack <= 0) m_inventory.Remove(item);
        }
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    // The game fills the world's database from the one the main menu loaded.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        UpdateRegisters();
    }

    private void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
            m_itemByHash[item.name.GetStableHashCode()] = item;
    }

    public GameObject GetItemPrefab(string name) => m_itemByHash.TryGetValue(name.GetStableHashCode(), out GameObject item) ? item : null;
}

public class Piece : MonoBehaviour
{
    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public Requirement[] m_resources = new Requirement[0];

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public bool m_recover = true;
    }
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class WearNTear : MonoBehaviour
{
    public GameObject m_new;
    public GameObject m_worn;
    public GameObject m_broken;
    public MeshRenderer m_snow;
    public MeshRenderer m_snowWorn;
    public MeshRenderer m_snowBroken;
    public Action m_onDestroyed;

    // The hammer's remove: the remover takes ownership, the piece's own parts are told while its
    // view is still valid, then the piece leaves the world.
    public void Remove()
    {
        GetComponent<ZNetView>()?.ClaimOwnership();
        m_onDestroyed?.Invoke();
        ZNetScene.instance.Destroy(gameObject);
    }
}

public class Container : MonoBehaviour
{
    public string m_name = "Container";
}

// Effects remove themselves after a while.
public class TimedDestruction : MonoBehaviour
{
    public float m_timeout = 1f;

    private void Awake()
    {
        Invoke(nameof(DestroyNow), m_timeout);
    }

    private void DestroyNow()
    {
        Object.Destroy(gameObject);
    }
}
