/*
 * Each test builds a GameHost with seed 42 and drives it with scripted input strings ("key",
 * "mouse", "click", "scroll", "frames", "slot panel index button"). The tests then check the
 * player's Inventory, the UI panels, the cursor, a chest and dropped ItemObjects. Some tests call
 * the Inventory methods directly to pin down stacking, bad-index and sync rules. Judging by the
 * tests, the hotbar inventory has five slots (indices 0 to 4) and kind 0 stacks to 16.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class InventoryTests
{
    // J9: ` adds one item of kind 0 into a stack of its kind, else the first empty slot; tab opens and closes the window
    [Fact]
    public void BackquoteAddsAnItemThatTheHotbarShows()
    {
        GameHost host = new GameHost(42).Do("key `", "key `", "key `");
        Inventory inventory = host.Player().inventory;
        Assert.Equal(3, inventory.GetItem(0).instanceData.count);
        Assert.Equal("3", host.Panel("hotbar").slots[0].itemCountText.text);
        // This stub always uses the fixed Screen size and places the ray origin at the camera
        // position; Unity instead uses the target texture's size when one is set and starts the
        // ray on the near clip plane.
        for (int i = 0; i < 14; i++) host.Run("key `");
        Assert.Equal(16, inventory.GetItem(0).instanceData.count);
        Assert.Equal(1, inventory.GetItem(1).instanceData.count);

        GameObject window = host.scene.inventoryUIManager.inventoryWindow;
        host.Do("key tab");
        Assert.True(window.activeSelf);
        // Opening the window also binds the equipment panel, whose inventory has 6 slots.
        Assert.Equal(6, host.Panel("equipment").inventory.size);
        host.Do("key tab");
        Assert.False(window.activeSelf);
    }

    // J10: a left click picks up (the slot shows it faded) and puts down; on its own slot it lets go; a right click picks up half
    [Fact]
    public void TheCursorPicksUpPutsDownAndSplitsStacks()
    {
        GameHost host = new GameHost(42).Do("key `", "key `", "key `", "slot hotbar 0 0");
        Inventory inventory = host.Player().inventory;
        ContainerUI hotbar = host.Panel("hotbar");
        Cursor cursor = host.scene.inventoryUIManager.cursor;
        // A left click only picks up: the stack of 3 stays in slot 0 while held, and its icon is
        // drawn at alpha 0.2.
        Assert.Equal(0.2f, hotbar.slots[0].itemIcon.color.a);
        Assert.Equal(3, inventory.GetItem(0).instanceData.count);
        // Putting the stack down on empty slot 2 moves all 3, empties slot 0 and restores full
        // alpha.
        host.Do("slot hotbar 2 0");
        Assert.False(inventory.HasItem(0));
        Assert.Equal(3, inventory.GetItem(2).instanceData.count);
        Assert.Equal(1f, hotbar.slots[2].itemIcon.color.a);

        // The first click picks the stack up and the second, on the same slot, lets go, so nothing
        // moves.
        host.Do("slot hotbar 2 0", "slot hotbar 2 0");
        Assert.False(cursor.IsHolding());
        Assert.Equal(3, inventory.GetItem(2).instanceData.count);
        // A right click on 3 takes half rounded up: the cursor holds 2 and slot 2 keeps 1.
        host.Do("slot hotbar 2 1");
        Assert.Equal(2, cursor.placeholder.instanceData.count);
        host.Do("slot hotbar 4 0");
        Assert.Equal(1, inventory.GetItem(2).instanceData.count);
        Assert.Equal(2, inventory.GetItem(4).instanceData.count);
    }

    [Fact]
    public void PuttingDownStacksUpToMaxStackSizeElseSwaps()
    {
        GameHost host = new GameHost(42);
        Inventory inventory = host.Player().inventory;
        inventory.AddItemAtIndex(new Item(0, 10, "", false), 0);
        inventory.AddItemAtIndex(new Item(0, 10, "", false), 1);
        inventory.AddItemAtIndex(new Item(1, 1, "", false), 2);
        // Putting 10 onto 10 of the same kind tops the target up to 16, and the 4 left over stay
        // in slot 0.
        host.Do("slot hotbar 0 0", "slot hotbar 1 0");
        Assert.Equal(4, inventory.GetItem(0).instanceData.count);
        Assert.Equal(16, inventory.GetItem(1).instanceData.count);

        // A different kind on the target swaps the two stacks, and the moved item's slot index is
        // updated to 2.
        host.Do("slot hotbar 2 0", "slot hotbar 1 0");
        Assert.Equal(1, inventory.GetItem(1).internalData.id);
        Assert.Equal(16, inventory.GetItem(2).instanceData.count);
        Assert.Equal(2, inventory.GetItem(2).slot.index);
    }

    // J11: a right click opens the chest; a left click on it puts the held item in; items move with the cursor
    [Fact]
    public void AChestOpensOnRightClickAndTakesItemsFromTheCursor()
    {
        // The pointer goes to the centre of the 1280x720 screen. The sequence leaves a 10-slot
        // object named smallChest, which the right click opens in the container panel.
        GameHost host = new GameHost(42).Do("key u", "mouse 640 360", "click 0", "frames 2", "click 1", "key `", "key `", "key `");
        Inventory chest = GameObject.Find("smallChest").GetComponent<Inventory>();
        Inventory inventory = host.Player().inventory;
        Assert.Equal(10, chest.size);
        Assert.Equal(chest, host.Panel("container").inventory);
        host.Do("slot hotbar 0 0", "slot container 0 0");
        Assert.Equal(3, chest.GetItem(0).instanceData.count);
        Assert.False(inventory.HasItem(0));

        // Two more items make a held stack of 2. A left click off any slot puts them into the open
        // chest: 3 + 2 = 5.
        host.Do("key `", "key `", "slot hotbar 0 0", "click 0");
        Assert.Equal(5, chest.GetItem(0).instanceData.count);
        Assert.False(inventory.HasItem(0));
        Assert.False(host.scene.inventoryUIManager.cursor.IsHolding());
        host.Do("slot container 0 0", "slot hotbar 3 0");
        Assert.Equal(5, inventory.GetItem(3).instanceData.count);
        Assert.False(chest.HasItem(0));
    }

    [Fact]
    public void AddingAStackFromASlotMovesExactlyItsCount()
    {
        GameHost host = new GameHost(42);
        Inventory inventory = host.Player().inventory;
        Inventory other = host.Player().equipmentInventory;
        other.AddItemAtIndex(new Item(0, 14, "", false), 2);
        inventory.AddItemAtIndex(new Item(0, 5, "", false), 0);
        // Slot 2 takes 2 to reach 16, and the remaining 3 go to the first empty slot, 0. The
        // return value 5 is the whole count moved, and the source slot is cleared.
        Assert.Equal(5, other.AddItem(inventory.GetItem(0)));
        Assert.Equal(16, other.GetItem(2).instanceData.count);
        Assert.Equal(3, other.GetItem(0).instanceData.count);
        Assert.False(inventory.HasItem(0));

        inventory.AddItemAtIndex(new Item(0, 5, "", false), 0);
        // The count argument limits the move: slot 0 grows from 3 to 5 and the source keeps 5 - 2
        // = 3.
        Assert.Equal(2, other.AddItem(inventory.GetItem(0), 2));
        Assert.Equal(5, other.GetItem(0).instanceData.count);
        Assert.Equal(3, inventory.GetItem(0).instanceData.count);
    }

    // J12: scroll selects the next or previous slot, wrapping around
    [Fact]
    public void ScrollSelectsTheNextOrPreviousHotbarSlot()
    {
        // A negative scroll moves forward from 0 to 1. Two forward scrolls of +1 go back to 0 and
        // then wrap to 4, and -1 wraps from 4 to 0.
        GameHost host = new GameHost(42).Do("scroll -1");
        Assert.Equal(1, host.scene.hotbar.selectedSlot);
        host.Do("scroll 1", "scroll 1");
        Assert.Equal(4, host.scene.hotbar.selectedSlot);
        host.Do("scroll -1");
        Assert.Equal(0, host.scene.hotbar.selectedSlot);
    }

    // J13: a drop spawns an ItemObject with that count at the owner or the given place; PickUp fills the inventory
    [Fact]
    public void DroppingSpawnsAnItemObjectAndPickUpTakesItBack()
    {
        GameHost host = new GameHost(42);
        Inventory inventory = host.Player().inventory;
        inventory.AddItem(new Item(0, 5, "", false));
        // Dropping 2 of 5 spawns a slotless item one unit above the player and leaves 3.
        inventory.DropItem(0, 2);
        GameObject dropped = GameObject.Find("ItemObject(Clone)");
        Item item = dropped.GetComponent<ItemObject>().item;
        Assert.Equal(2, item.instanceData.count);
        Assert.False(item.HasSlot());
        Assert.Equal(host.player.transform.position + Vector3.up, dropped.transform.position);
        Assert.Equal(3, inventory.GetItem(0).instanceData.count);

        // The renaming makes the next Find return the second drop rather than this one.
        dropped.name = "First drop";
        Transform place = new GameObject("Place").transform;
        place.position = new Vector3(1, 2, 3);
        // A count of -1 drops the whole stack of 3, placed at (1,2,3) plus one unit up, that is
        // (1,3,3).
        inventory.DropItem(0, -1, place);
        dropped = GameObject.Find("ItemObject(Clone)");
        Assert.Equal(3, dropped.GetComponent<ItemObject>().item.instanceData.count);
        Assert.Equal(new Vector3(1, 3, 3), dropped.transform.position);
        Assert.False(inventory.HasItem(0));

        // The first drop's 2 items land in the now empty slot 0.
        host.Player().PickUp(item);
        Assert.Equal(2, inventory.GetItem(0).instanceData.count);
    }

    // J14: AddItem, AddItemAtIndex, Remove, GetItem, HasItem; bad indexes and an uninitialised inventory are logged as errors
    [Fact]
    public void InventoryCallsChangeSlotsAndRejectBadIndexes()
    {
        GameHost host = new GameHost(42);
        Inventory inventory = host.Player().inventory;
        Assert.Equal(3, inventory.AddItem(new Item(0, 3, "", false)));
        Assert.Equal(2, inventory.AddItemAtIndex(new Item(0, 2, "", false), 4));
        Assert.True(inventory.HasItem(4));
        Assert.Equal(2, inventory.Remove(4).instanceData.count);
        Assert.False(inventory.HasItem(4));

        // Console output is captured so the errors these bad calls log can be counted. Index 5 is
        // one past the last of the five slots. Of the six calls, four are expected to log.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        Assert.Equal(0, inventory.AddItemAtIndex(new Item(0, 1, "", false), 5));
        Assert.Equal(default(Item), inventory.Remove(-1));
        inventory.DropItem(7);
        Assert.Equal(default(Item), inventory.GetItem(5));
        Assert.False(inventory.HasItem(-1));
        Assert.Equal(0, new GameObject("Box").AddComponent<Inventory>().AddItem(new Item(0, 1, "", false)));
        Console.SetOut(console);
        // Splitting on "Error:" yields one more piece than there are occurrences.
        Assert.Equal(4, log.ToString().Split("Error:").Length - 1);
        // None of the rejected calls may change the slots.
        Assert.Equal(3, inventory.GetItem(0).instanceData.count);
        for (int i = 1; i < 5; i++) Assert.False(inventory.HasItem(i));
    }

    // J16: the transactions (ADD, SET, REMOVE) applied on a copy give the same slots
    [Fact]
    public void TransactionsAppliedOnACopyGiveTheSameSlots()
    {
        GameHost host = new GameHost(42).Do("key `", "key `", "key `");
        Inventory inventory = host.Player().inventory;
        Inventory copy = new GameObject("Copy").AddComponent<Inventory>();
        // The ADD transactions are replayed from the last index down into an empty inventory, and
        // they must leave it with the same 5 slots.
        for (int i = inventory.size - 1; i >= 0; i--) copy.TargetSyncInventoryTransaction(null, "ADD", i, new Item(), inventory.inventory[i]);
        Assert.Equal(5, copy.size);
        Assert.Equal(inventory.inventory[0], copy.inventory[0]);

        Item before = inventory.GetItem(0);
        // Moving slot 0's stack onto empty slot 1 becomes a REMOVE at 0 and a SET at 1 on the
        // copy.
        host.Do("slot hotbar 0 0", "slot hotbar 1 0");
        copy.RpcSyncInventoryTransaction("REMOVE", 0, before, inventory.GetItem(0));
        copy.RpcSyncInventoryTransaction("SET", 1, new Item(), inventory.GetItem(1));
        Assert.Equal(Holds(inventory), Holds(copy));
        Assert.Equal("- 0x3 - - -", Holds(inventory));
        // Out-of-range indexes and an unknown action name must leave the copy unchanged.
        copy.RpcSyncInventoryTransaction("SET", 5, new Item(), inventory.GetItem(1));
        copy.RpcSyncInventoryTransaction("REMOVE", 5, new Item(), new Item());
        copy.RpcSyncInventoryTransaction("MOVE", 1, new Item(), new Item());
        Assert.Equal(Holds(inventory), Holds(copy));
    }

    // What each slot holds: kind x count, or - when empty
    private static string Holds(Inventory inventory)
    {
        // For example, an empty slot next to three of kind 0 gives "- 0x3".
        return string.Join(" ", inventory.inventory.ConvertAll(item => item.IsNull() ? "-" : item.internalData.id + "x" + item.instanceData.count));
    }
}
