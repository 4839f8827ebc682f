/*
 * Keeps the selected hotbar slot and binds its panel to the player's inventory in the first Update
 * where none is bound and game.player is set. The slot index wraps modulo hotbarSize; with a size
 * of 5, the next slot after 4 is 0 and the previous slot before 0 is 4.
 */
using UnityEngine;

// Shows the player's inventory, and which of its slots is selected
public class Hotbar : MonoBehaviour {
    public Game game;
    public ContainerUI containerUI;
    public int selectedSlot = 0;

    private void Update() {
        if (containerUI.inventory == null && game.player)
            containerUI.SetInventory(game.player.GetComponent<Player>().inventory);
    }

    public void SetNextSlot() {
        selectedSlot = (selectedSlot + 1) % game.player.GetComponent<Player>().hotbarSize;
    }

    public void SetPrevSlot() {
        int hotbarSize = game.player.GetComponent<Player>().hotbarSize;
        selectedSlot = (selectedSlot - 1 + hotbarSize) % hotbarSize;
    }
}
