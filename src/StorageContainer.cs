using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An Interactable that owns an Inventory, set up in Start from that inventory's own size and
/// title. A left click goes to the inventory UI cursor, and a right click opens the inventory.
/// </summary>
public class StorageContainer : Interactable {
    protected override void Start() {
        base.Start();
        Inventory inventory = GetComponent<Inventory>();
        inventory.InitializeInventory(inventory.size, inventory.title, gameObject);
    }

    protected override void Update() {
        base.Update();
    }

    public override void OnLeftClick() {
        game.inventoryUIManager.cursor.OnLeftClick(this);
    }

    public override void OnRightClick() {
        OpenInventory();
    }
}
