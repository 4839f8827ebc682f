/*
 * Toggles the inventory window. When the window is open, any call closes it and unbinds both
 * panels, whatever the argument. When it is closed, the call opens it, binds the player's
 * equipment inventory, and shows and binds the container panel only for a non-null container
 * inventory.
 */
using UnityEngine;

// Opens and closes the inventory window: the player's equipment, and beside it a container's inventory
public class InventoryUIManager : MonoBehaviour
{
    public Game game;
    public Cursor cursor;
    public GameObject inventoryWindow;
    public ContainerUI equipmentUI;
    public ContainerUI containerUI;

    public void OpenCloseInventory(Inventory otherInventory)
    {
        if (inventoryWindow.activeSelf)
        {
            inventoryWindow.SetActive(false);
            equipmentUI.SetInventory(null);
            containerUI.SetInventory(null);
            return;
        }

        inventoryWindow.SetActive(true);
        equipmentUI.SetInventory(game.player.GetComponent<Player>().equipmentInventory);
        containerUI.gameObject.SetActive(otherInventory != null);
        containerUI.SetInventory(otherInventory);
    }
}
