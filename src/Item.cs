using UnityEngine;

// An item, or a stack of items of one kind. It is a value: inventories copy, compare and change it.
// The default item is empty. Mirror sends it in commands, so it only has plain fields.
public struct Item
{
    public Slot slot;
    public ItemInstanceData instanceData;
    public ItemData internalData;

    public Item(Slot slot)
    {
        this = default(Item);
        this.slot = slot;
    }

    public Item(int id, int count, string data, bool placeholder)
    {
        this = default(Item);
        internalData = ItemData.GetItemData(id);
        instanceData.count = count;
        instanceData.data = data;
        instanceData.placeholder = placeholder;
    }

    // Nothing left in the stack
    public bool IsNull()
    {
        return instanceData.count <= 0;
    }

    public bool CanStack(Item other)
    {
        return !IsNull() && !other.IsNull() && internalData.id == other.internalData.id;
    }

    public bool HasSlot()
    {
        return slot.slotObject != null;
    }

    public Inventory GetInventory()
    {
        return HasSlot() ? slot.slotObject.GetComponent<Inventory>() : null;
    }
}

// What one stack holds
public struct ItemInstanceData
{
    public int count;
    public bool placeholder; // picked up by the cursor, but still in its slot
    public string data;
}

// The definition of a kind of item
public struct ItemData
{
    public int id;
    public int maxStackSize;
    public string spritePath;

    private static readonly ItemData[] items =
    {
        new ItemData { id = 0, maxStackSize = 16, spritePath = "Items/0" },
        new ItemData { id = 1, maxStackSize = 1, spritePath = "Items/1" }
    };

    public static ItemData GetItemData(int id)
    {
        return items[id];
    }
}

// A place in an inventory: the object that holds the inventory, and the index in it
public struct Slot
{
    public GameObject slotObject;
    public int index;

    public Slot(GameObject slotObject, int index)
    {
        this.slotObject = slotObject;
        this.index = index;
    }

    public Item GetItem()
    {
        return slotObject.GetComponent<Inventory>().GetItem(index);
    }
}
