/*
    Documentation: https://mirror-networking.gitbook.io/docs/guides/networkbehaviour
    API Reference: https://mirror-networking.com/docs/api/Mirror.NetworkBehaviour.html
*/

using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

// This will create a new Inventory for each object created/placed in the level, and initialize each of the items with a reference to itself.
// We should luckily never need to create these programatically, because they will all be linked from the start. (Backpack, hotbar, etc.)
public class Inventory : NetworkBehaviour
{
    /// <summary>
    /// Clamped to 1..100 by InitializeInventory, then reset to the list length after every synced
    /// transaction. The bounds checks in GetItem, HasItem, AddItem and the drop methods use this
    /// value rather than inventory.Count.
    /// </summary>
    [SyncVar]
    public int size;
    [SyncVar]
    public string title;
    [SyncVar] 
    public GameObject owner;
    
    /// <summary>
    /// Each entry carries a Slot naming this GameObject and its own index, so an item can find its
    /// way back to this inventory and position. Empty slots are kept as empty Items rather than
    /// removed.
    /// </summary>
    public List<Item> inventory = new List<Item>();
    public ContainerUI containerUI;
    /// <summary>
    /// When false, local changes are not sent to the server, and the server does not broadcast
    /// changes it receives.
    /// </summary>
    [SyncVar] 
    public bool syncInventory = true;

    #region Start & Stop Callbacks

    public override void OnStartClient()
    {
        base.OnStartClient();
    }

    #endregion

    void Start()
    {
        // A client asks the server to replay every slot to it as ADD transactions, which fill or
        // overwrite its local list.
        if (!isServer)
        {
            CmdRequestInventorySync(GetComponent<NetworkIdentity>().connectionToClient);
        }
    }
    
    public void InitializeInventory(int size, string title, GameObject owner)
    {
        if (Initialized())
        {
            Debug.LogWarning("(Inventory) Attempted to initialize inventory that was already initialized for: " + this.name);
            return;
        }
        
        Debug.Log("(Inventory) Initializing inventory for: " + this.name);
        // Out-of-range sizes are clamped: -1 or anything above 100 becomes 100, and the next step
        // lifts 0 or negatives to 1, so 250 gives 100 and -5 gives 1.
        this.size = size == -1 || size > 100 ? 100 : size;
        this.size = this.size < 1 ? 1 : this.size;
        this.title = title;
        this.owner = owner;
        
        // Every slot starts as an empty Item whose Slot records this object and index i, which
        // later lets AddItemAtIndex write moved items back to their source.
        for (var i = 0; i < this.size; i++)
        {
            Item item = new Item();
            item.slot = new Slot(gameObject, i);
            inventory.Add(item);
        }
    }

    [TargetRpc]
    public void TargetSyncInventoryTransaction(NetworkConnection connection, string action, int index, Item oldItem, Item newItem)
    {
        ExecuteInventoryTransaction(action, index, oldItem, newItem);
    }
    
    [ClientRpc]
    public void RpcSyncInventoryTransaction(string action, int index, Item oldItem, Item newItem)
    {
        ExecuteInventoryTransaction(action, index, oldItem, newItem);
    }
    
    [Command(ignoreAuthority = true)]
    void CmdNotifyServerOnChange(string action, int index, Item oldItem, Item newItem, NetworkConnectionToClient sender = null)
    {
        // The sender check applies only when this object has an owning connection; a container
        // with no owning connection accepts changes from any client.
        if (connectionToClient != null && sender != connectionToClient) return; // A player's inventory is changed only by that player
        ExecuteInventoryTransaction(action, index, oldItem, newItem);
        // The change is applied on the server and then broadcast, so the sending client also
        // receives it back; its SET path skips it when the slot already equals newItem.
        ServerNotifyClientsOnChange(action, index, oldItem, newItem);
    }

    [Command(ignoreAuthority = true)]
    void CmdRequestInventorySync(NetworkConnectionToClient connection)
    {
        // Each slot goes out as an ADD; the receiving client turns ADD into SET for indices it
        // already has and appends the rest.
        for (int i = 0; i < inventory.Count; i++)
        {
            TargetSyncInventoryTransaction(connection, "ADD", i, new Item(), inventory[i]);
        }
    }

    void ExecuteInventoryTransaction(string action, int index, Item oldItem, Item newItem)
    {
        // ADD is the only action allowed past the end of the list; negative indices are always
        // rejected.
        if (index < 0 || (index >= inventory.Count && action != "ADD"))
        {
            Debug.LogError("(InventoryTransaction) (" + action + ") Error syncing inventory. Index out of range. Index: " + index + " - Size: " + inventory.Count);
            return;
        }
        
        if (action == "ADD" && index < inventory.Count)
        {
            action = "SET";
        }
        
        switch (action)
        {   
            case "ADD":
                // Gaps are padded with empty items, each slotted at its own position. With 3
                // entries, ADD at 5 appends empties at 3 and 4, then newItem at 5. An ADD whose
                // index is below the count was already turned into SET above.
                while(inventory.Count < index)
                {
                    inventory.Add(new Item(new Slot(gameObject, inventory.Count)));
                }
                if (inventory.Count == index)
                {
                    inventory.Add(newItem);
                }
                break;
            case "REMOVE":
                if (!inventory[index].IsNull())
                {
                    inventory[index] = new Item(inventory[index].slot);
                }
                break;
            case "SET":
                if (!inventory[index].Equals(newItem))
                {
                    inventory[index] = newItem;
                }
                break;
            default:
                Debug.LogError("(Inventory) Error syncing inventory transaction. Invalid action type: " + action);
                break;
        }
        
        // Keeps size in step with the list, since padding can grow it.
        size = inventory.Count;
        UpdateInventoryUI();
    }

    [Server]
    void ServerNotifyClientsOnChange(string action, int index, Item oldItem, Item newItem)
    {
        if (syncInventory) RpcSyncInventoryTransaction(action, index, oldItem, newItem);
    }

    void SyncInventoryTransaction(string action, int index, Item oldItem, Item newItem)
    {
        // When syncing is off, changes stay local and neither the server nor other clients hear of
        // them.
        if (!syncInventory) return;
        
        // The caller has already changed its own list. The server therefore only broadcasts, and a
        // client only forwards to the server, which applies the change and rebroadcasts it.
        if (isServer)
        {
            ServerNotifyClientsOnChange(action, index, oldItem, newItem);
        }
        else
        {
            CmdNotifyServerOnChange(action, index, oldItem, newItem);
        }
    }

    public bool Initialized()
    {
        return inventory != null && inventory.Count > 0 && name != "";
    }
    
    public void UpdateInventoryUI()
    {
        if (containerUI != null)
        {
            containerUI.UpdateUI();
        }
    }

    public Item GetItem(int index)
    {
        // Out-of-range indices give a default Item instead of throwing.
        if (index < 0 || index >= size)
        {
            return default(Item);
        }
        
        return inventory[index];
    }
    
    public bool HasItem(int index)
    {
        if (index < 0 || index >= size)
        {
            return false;
        }
        
        return !inventory[index].IsNull();
    }
    
    // Add an item to the inventory, if it can be added. Return the number of items that were added.
    // We can also specify a count to add, which will not exceed the maximum stack size of the item.
    // This method should add the item to a pre-existing stack if it can, and if not, add it to an empty slot.
    public int AddItem(Item itemToAdd, int count = -1)
    {
        if (!Initialized())
        {
            Debug.LogError("Tried to add item to non-initialized inventory");
            return 0;
        }
        
        Debug.Log("(Inventory) Adding item to inventory");
        
        // -1 or anything above the stack on hand means the whole stack; for example, a stack of 5
        // with count 8 adds at most 5.
        count = count == -1 || count > itemToAdd.instanceData.count ? itemToAdd.instanceData.count : count;
        int addedCount = 0;

        int i;
        for (i = 0; i < size; i++)
        {
            // The first pass only tops up existing stacks that accept this item, in slot order.
            if (inventory[i].IsNull() || !inventory[i].CanStack(itemToAdd)) continue;
            if (itemToAdd.IsNull() || count == 0) break;
            
            int added = AddItemAtIndex(itemToAdd, i, count, false);
            addedCount += added;
            count -= added;
            
            // Without a slot, the caller's copy is reduced here. With a slot, AddItemAtIndex has
            // already written the reduced source item back, so it is reloaded from there.
            if (!itemToAdd.HasSlot()) itemToAdd.instanceData.count -= added;
            else itemToAdd = itemToAdd.slot.GetItem(); // The slot keeps what is left of the item
        }
        
        // Add to an empty slot if still needed
        for (int j = 0; j < size; j++)
        {
            // The second pass puts all that remains into the first empty slot found and then
            // stops, so at most one empty slot is used.
            if (itemToAdd.IsNull() || count == 0) break;
            
            Item item = inventory[j];
            if (item.IsNull())
            {
                int added = AddItemAtIndex(itemToAdd, j, count, false);
                addedCount += added;
                count -= added;
                break;
            }
        }
        
        if (count > 0)
        {
            if (addedCount > 0) Debug.Log("(Inventory) Failed to add all items in inventory");
            else Debug.Log("(Inventory) Failed to add item to inventory");
        }
        
        UpdateInventoryUI();

        return addedCount;
    }

    // Returns the number of items that were ACTUALLY added to the inventory. If a swap was made, we need to not count either the old or new item that was swapped.
    public int AddItemAtIndex(Item itemToAdd, int index, int count = -1, bool shouldSwap = true)
    {
        if (itemToAdd.IsNull() || index < 0 || index >= size)
        {
            Debug.LogError("(Inventory) Cannot add item to inventory whose index is out of range. Index: " + index + " - Size: " + size);
            return 0;
        }

        // Same clamp as in AddItem: -1 or too large means the item's whole stack.
        count = count == -1 || count > itemToAdd.instanceData.count ? itemToAdd.instanceData.count : count;
        Debug.Log("(Cursor) Adding " + count + " items");
        int addedCount = 0;
        Item state = inventory[index];
        // originalState and originalItemToAdd are compared with the results at the end to decide
        // which slots need syncing.
        Item originalState = state;
        Item originalItemToAdd = itemToAdd;

        if (state.IsNull())
        {
            // An empty slot takes the whole requested count, with no maxStackSize limit, and keeps
            // its own Slot.
            state = itemToAdd;
            state.instanceData.count = count;
            itemToAdd.instanceData.count -= count;
            state.slot = originalState.slot;    
            addedCount = count; 
            count = 0;     
            Debug.Log("(Cursor) New count: " + itemToAdd.instanceData.count);
        }
        else if (state.CanStack(itemToAdd))
        {
            // Overflow past maxStackSize stays with the source. For example, with a max of 64, a
            // slot holding 60 and 10 being added, the total is 70 and the remainder is 6. The
            // source loses 4, the slot ends at 64, and 4 is returned.
            state.instanceData.count += count;
            int remainder = state.instanceData.count - state.internalData.maxStackSize;
            remainder = remainder < 0 ? 0 : remainder;
            itemToAdd.instanceData.count -= (count - remainder);
            state.instanceData.count -= remainder;
            addedCount = count - remainder;
            count -= addedCount;
        }
        else if(shouldSwap && itemToAdd.HasSlot() && count >= itemToAdd.instanceData.count)
        {
            // A swap happens only when shouldSwap is set, the incoming item has a slot to receive
            // the displaced one, and the whole stack is being moved. The two items trade Slots so
            // each points at its new position, and nothing counts as added.
            Item originalSlotItem = state;
            state = itemToAdd;
            itemToAdd = originalSlotItem;
            itemToAdd.slot = state.slot;
            state.slot = originalSlotItem.slot;            
            addedCount = 0;        
        }
        else
        {
            Debug.LogError("(Inventory) Unknown error trying to add item to inventory at slot: " + index);
            return 0;
        }
        
        Debug.Log("(Inventory) Adding item to index: " + index + " (" + title + ")");

        // An item with a slot is written back to its source inventory, which may be this one or
        // another. That slot is synced only if its content changed.
        if (itemToAdd.HasSlot())
        {
            Inventory inv = itemToAdd.GetInventory();
            inv.inventory[itemToAdd.slot.index] = itemToAdd;
            inv.UpdateInventoryUI();
            
            if (!itemToAdd.Equals(originalItemToAdd))
            {
                Debug.Log("(Inventory) Removing item from index: " + itemToAdd.slot.index + " (" + itemToAdd.GetInventory().title + ")");
                inv.SyncInventoryTransaction(itemToAdd.IsNull() ? "REMOVE" : "SET", itemToAdd.slot.index, originalItemToAdd, itemToAdd);
            }
        }
        
        // The target slot is written after the source, so when both are in the same inventory at
        // the same index, the target value wins.
        inventory[index] = state;
        UpdateInventoryUI();
        // Empty results sync as REMOVE and others as SET, and only when the slot changed.
        if (!state.Equals(originalState)) SyncInventoryTransaction(state.IsNull() ? "REMOVE" : "SET", index, originalState, state);
        
        return addedCount;
    }

    // Returns the item that was removed.
    public Item Remove(int index)
    {
        if (index < 0 || index >= size)
        {
            Debug.LogError("(Inventory) Tried to remove item not within bounds. Index: " + index);
            return default(Item);
        }

        Item state = inventory[index];
        // The emptied item keeps the slot, so the position stays addressable.
        Item newState = new Item(state.slot);
        inventory[index] = newState;

        UpdateInventoryUI();
        if (!newState.Equals(state)) SyncInventoryTransaction("REMOVE", index, state, newState);
        
        return state;
    }
    
    public void DropItem(int index, int count = -1, Transform dropLocation = null)
    {
        if (index < 0 || index >= size || inventory[index].IsNull())
        {
            Debug.LogError("(Inventory) Tried to drop item whose index is out of bounds, or item is null.");
            return;
        }
        
        Item itemToRemove = inventory[index];
        count = count == -1 || count > itemToRemove.instanceData.count ? itemToRemove.instanceData.count : count;
        // With no location given, the owner's transform is used; if neither exists, nothing is
        // dropped.
        dropLocation = dropLocation == null && owner != null ? owner.transform : dropLocation;
        
        if (!dropLocation)
        {
            Debug.Log("(Inventory) Failed to drop item with no owner or specified location to drop");
            return;
        }

        Vector3 position = dropLocation.position;
        Quaternion rotation = dropLocation.rotation;

        // Since we are now using an item object, it should sync via OnSerializeItem in the ItemObject script.
        if (isServer) ServerDropItem(itemToRemove, count, position, rotation);
        else CmdDropItem(itemToRemove, count, position, rotation);
    }
    
    [Command(ignoreAuthority = true)]
    public void CmdDropItem(Item item, int count, Vector3 position, Quaternion rotation, NetworkConnectionToClient sender = null)
    {
        // Besides the ownership check, the slot named by the client's item must hold something on
        // the server.
        if ((connectionToClient != null && sender != connectionToClient) || !HasItem(item.slot.index)) return; // A player's inventory is changed only by that player
        ServerDropItem(inventory[item.slot.index], count, position, rotation); // The server drops what its own slot holds
    }
    
    [Server]
    public void ServerDropItem(Item item, int count, Vector3 position, Quaternion rotation)
    {
        Debug.Log("(Inventory) Server dropping item");

        // The spawned object appears one unit above the drop position.
        ItemObject itemObject = Instantiate(Resources.Load("ItemObjectPrefab", typeof(GameObject)) as GameObject, position + Vector3.up,
            rotation).GetComponent<ItemObject>();    
        NetworkServer.Spawn(itemObject.gameObject);    
                
        Item originalState = item;
        // Worked split: for a slot of 10 dropping 3, the spawned object gets a slotless stack of 3
        // and 7 stays in the slot, synced as SET. Dropping all 10 syncs the slot as REMOVE if it
        // then reads as empty.
        count = count < 0 || count > item.instanceData.count ? item.instanceData.count : count;
        Item state = item;
        state.instanceData.count = count;
        state.slot = default(Slot);
        item.instanceData.count -= count;     
        
        itemObject.item = state;
        inventory[item.slot.index] = item;
        
        if (!item.Equals(originalState) && syncInventory)
        {
            if (item.IsNull())
            {
                SyncInventoryTransaction("REMOVE", item.slot.index, originalState, item);
            }
            else
            {
                SyncInventoryTransaction("SET", item.slot.index, originalState, item);
            }
        }
        
        UpdateInventoryUI();
    }
}
