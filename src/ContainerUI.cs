/*
 * Binds one Inventory to a fixed list of slot views and keeps the link both ways: SetInventory
 * clears the old inventory's containerUI, sets the new one and redraws. UpdateUI fills slot i from
 * inventory.inventory[i] and disables every slot past the list, or all of them when nothing is
 * bound.
 */
using System.Collections.Generic;
using UnityEngine;

// Shows one inventory in its slots
public class ContainerUI : MonoBehaviour
{
    public Inventory inventory;
    public List<InventorySlot> slots = new List<InventorySlot>();

    public void SetInventory(Inventory newInventory)
    {
        if (inventory != null) { inventory.containerUI = null; }

        inventory = newInventory;
        if (inventory != null) { inventory.containerUI = this; }

        UpdateUI();
    }

    // Slots past the inventory's size are hidden
    public void UpdateUI()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            if (inventory == null || i >= inventory.inventory.Count)
            {
                slots[i].Disable();
                continue;
            }

            slots[i].Enable();
            slots[i].AddItem(inventory.inventory[i]);
        }
    }
}
