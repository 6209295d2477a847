// Stand-in for the base classes of NGUI's "Inventory System" example that the example scripts kept in the
// game build on: InvBaseItem, InvGameItem, InvDatabase, InvEquipment, UIItemSlot and UIItemStorage.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class InvBaseItem
{
    public enum Slot { None, Weapon, Shield, Body, Shoulders, Bracers, Boots, Trinket, _LastDoNotUse }

    public int id16;
    public string name;
    public string description;
    public Slot slot = Slot.None;
    public int minItemLevel = 1;
    public int maxItemLevel = 50;
    public GameObject attachment;
    public Color color = Color.white;
    public string iconName = "";
}

[System.Serializable]
public class InvGameItem
{
    public enum Quality
    {
        Broken, Cursed, Damaged, Worn, Sturdy, Polished, Improved, Crafted, Superior, Enchanted, Epic, Legendary,
        _LastDoNotUse,
    }

    [SerializeField] int mBaseItemID = 0;
    public Quality quality = Quality.Sturdy;
    public int itemLevel = 1;

    InvBaseItem mBaseItem;

    public InvGameItem(int id) { mBaseItemID = id; }
    public InvGameItem(int id, InvBaseItem bi) { mBaseItemID = id; mBaseItem = bi; }

    public int baseItemID { get { return mBaseItemID; } }

    public InvBaseItem baseItem
    {
        get
        {
            if (mBaseItem == null) mBaseItem = InvDatabase.FindByID(baseItemID);
            return mBaseItem;
        }
    }

    public string name
    {
        get { return baseItem != null ? quality + " " + baseItem.name : null; }
    }
}

// Databases register themselves while enabled; an item's 32-bit id is (databaseID << 16) | id16.
public class InvDatabase : MonoBehaviour
{
    static List<InvDatabase> mList = new List<InvDatabase>();

    public int databaseID = 0;
    public List<InvBaseItem> items = new List<InvBaseItem>();

    public static InvDatabase[] list { get { return mList.ToArray(); } }

    void OnEnable() { if (!mList.Contains(this)) mList.Add(this); }
    void OnDisable() { mList.Remove(this); }

    InvBaseItem GetItem(int id16)
    {
        foreach (InvBaseItem item in items)
            if (item != null && item.id16 == id16) return item;
        return null;
    }

    static InvDatabase GetDatabase(int dbID)
    {
        foreach (InvDatabase db in mList)
            if (db != null && db.databaseID == dbID) return db;
        return null;
    }

    public static InvBaseItem FindByID(int id32)
    {
        InvDatabase db = GetDatabase((id32 >> 16) & 0xFFFF);
        return db != null ? db.GetItem(id32 & 0xFFFF) : null;
    }

    public static InvBaseItem FindByName(string exact)
    {
        foreach (InvDatabase db in mList)
            foreach (InvBaseItem item in db.items)
                if (item != null && item.name == exact) return item;
        return null;
    }
}

// One item per slot; equipping shows the item's attachment on the matching InvAttachmentPoint children.
public class InvEquipment : MonoBehaviour
{
    InvGameItem[] mItems;

    public InvGameItem[] equippedItems { get { return mItems; } }

    // Puts the item in the slot and returns what was there; an item meant for another slot is handed back.
    public InvGameItem Replace(InvBaseItem.Slot slot, InvGameItem item)
    {
        InvBaseItem baseItem = (item != null) ? item.baseItem : null;
        if (slot == InvBaseItem.Slot.None)
        {
            if (item != null) Debug.LogWarning("Can't equip \"" + item.name + "\" because it doesn't specify an item slot");
            return item;
        }
        if (baseItem != null && baseItem.slot != slot) return item;

        if (mItems == null) mItems = new InvGameItem[(int)InvBaseItem.Slot._LastDoNotUse];
        InvGameItem prev = mItems[(int)slot - 1];
        mItems[(int)slot - 1] = item;

        // The attached object is not tinted here, whereas NGUI's InvEquipment sets the renderer
        // material color of what InvAttachmentPoint.Attach returns to the item's color.
        Attach(slot, baseItem != null ? baseItem.attachment : null);
        return prev;
    }

    // The attachment points (the game's InvAttachmentPoint: a `slot` field and an Attach(GameObject)
    // method) are found by name, as they are declared outside this library.
    void Attach(InvBaseItem.Slot slot, GameObject prefab)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        foreach (MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>())
        {
            if (mb == null || mb.GetType().Name != "InvAttachmentPoint") continue;
            FieldInfo f = mb.GetType().GetField("slot", flags);
            MethodInfo m = mb.GetType().GetMethod("Attach", flags, null, new System.Type[] { typeof(GameObject) }, null);
            if (f != null && m != null && (InvBaseItem.Slot)f.GetValue(mb) == slot) m.Invoke(mb, new object[] { prefab });
        }
    }

    public InvGameItem Equip(InvGameItem item)
    {
        if (item == null) return null;
        InvBaseItem bi = item.baseItem;
        if (bi != null) return Replace(bi.slot, item);
        Debug.LogWarning("Can't resolve the item ID of " + item.baseItemID);
        return item;
    }

    public InvGameItem Unequip(InvBaseItem.Slot slot) { return Replace(slot, null); }

    public bool HasEquipped(InvGameItem item)
    {
        if (mItems != null)
            foreach (InvGameItem i in mItems) if (i == item) return true;
        return false;
    }

    public InvGameItem GetItem(InvBaseItem.Slot slot)
    {
        if (slot == InvBaseItem.Slot.None || mItems == null) return null;
        int index = (int)slot - 1;
        return index < mItems.Length ? mItems[index] : null;
    }
}

// A slot shows the item it observes; a click picks it up, and a click while holding an item puts that
// one in (swapping with what was there).
public abstract class UIItemSlot : MonoBehaviour
{
    public UISprite icon;
    public UIWidget background;
    public UILabel label;

    static InvGameItem mDraggedItem;
    InvGameItem mItem;
    string mText = "";

    public static InvGameItem draggedItem { get { return mDraggedItem; } }

    protected abstract InvGameItem observedItem { get; }
    protected abstract InvGameItem Replace(InvGameItem item);

    /// <summary>
    /// No grab, place or error sound is played and the cursor is not set to the dragged item's
    /// icon, whereas NGUI's UIItemSlot does both when an item is picked up or dropped.
    /// </summary>
    void OnClick()
    {
        if (mDraggedItem != null) OnDrop(null);
        else if (mItem != null) mDraggedItem = Replace(null);
    }

    void OnDrag(Vector2 delta)
    {
        if (mDraggedItem == null && mItem != null) mDraggedItem = Replace(null);
    }

    void OnDrop(GameObject go)
    {
        InvGameItem item = Replace(mDraggedItem);
        if (mDraggedItem != item) mDraggedItem = item;
    }

    void Update()
    {
        InvGameItem i = observedItem;
        if (mItem == i) return;
        mItem = i;
        InvBaseItem bi = (i != null) ? i.baseItem : null;
        if (label != null)
        {
            string itemName = (i != null) ? i.name : null;
            if (string.IsNullOrEmpty(mText)) mText = label.text;
            label.text = (itemName != null) ? itemName : mText;
        }
        if (icon != null)
        {
            if (bi == null) icon.enabled = false;
            else
            {
                icon.spriteName = bi.iconName;
                icon.enabled = true;
            }
        }
        // The background takes the base item's color, whereas NGUI's UIItemSlot uses the game
        // item's color, which follows its quality.
        if (background != null) background.color = (bi != null) ? bi.color : Color.white;
    }
}

// A fixed number of item places; slots read and swap them by index.
public class UIItemStorage : MonoBehaviour
{
    public int maxItemCount = 8;
    /// <summary>
    /// Nothing here builds slots from maxRows and maxColumns, whereas NGUI's UIItemStorage creates
    /// a grid of slots from a template in its Start.
    /// </summary>
    public int maxRows = 4;
    public int maxColumns = 4;

    List<InvGameItem> mItems = new List<InvGameItem>();

    public List<InvGameItem> items
    {
        get
        {
            while (mItems.Count < maxItemCount) mItems.Add(null);
            return mItems;
        }
    }

    public InvGameItem GetItem(int slot) { return (slot >= 0 && slot < items.Count) ? mItems[slot] : null; }

    public InvGameItem Replace(int slot, InvGameItem item)
    {
        if (slot < 0 || slot >= maxItemCount) return item;
        InvGameItem prev = items[slot];
        mItems[slot] = item;
        return prev;
    }
}
