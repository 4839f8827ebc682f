using UnityEngine;

// The hand of the inventory UI. A picked up item stays in its slot, which shows it faded, until it is put down.
public class Cursor : MonoBehaviour
{
    public Item placeholder; // the item that is held, with the count that will be put down

    public bool IsHolding()
    {
        return !placeholder.IsNull() && placeholder.HasSlot();
    }

    public void OnLeftClick(InventorySlot inventorySlot)
    {
        if (!IsHolding())
        {
            PickUp(inventorySlot, inventorySlot.item.instanceData.count);
            return;
        }

        Inventory source = placeholder.GetInventory();
        if (!placeholder.slot.Equals(inventorySlot.item.slot))
        {
            // Put down: stacks, moves or swaps
            inventorySlot.item.GetInventory().AddItemAtIndex(placeholder.slot.GetItem(), inventorySlot.item.slot.index, placeholder.instanceData.count);
        }
        LetGo(source);
    }

    // Pick up half of the items in this slot
    public void OnRightClick(InventorySlot inventorySlot)
    {
        if (IsHolding()) { return; }

        PickUp(inventorySlot, (inventorySlot.item.instanceData.count + 1) / 2);
    }

    // Put the held item into the container's inventory
    public void OnLeftClick(StorageContainer container)
    {
        if (!IsHolding()) { return; }

        Inventory source = placeholder.GetInventory();
        container.GetComponent<Inventory>().AddItem(placeholder.slot.GetItem(), placeholder.instanceData.count);
        LetGo(source);
    }

    private void PickUp(InventorySlot inventorySlot, int count)
    {
        if (!inventorySlot.HasItem()) { return; }

        placeholder = inventorySlot.item;
        placeholder.instanceData.count = count;
        placeholder.instanceData.placeholder = true;
        placeholder.GetInventory().UpdateInventoryUI();
    }

    private void LetGo(Inventory source)
    {
        placeholder = default(Item);
        source.UpdateInventoryUI();
    }
}
