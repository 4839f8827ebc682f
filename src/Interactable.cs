using UnityEngine;

// Base of the objects that the player can point at and click
public class Interactable : MonoBehaviour {
    public Game game;
    public bool isLocal = false; // A placement ghost, which is not interactive

    protected virtual void Start() {
        game = GameObject.Find("Game").GetComponent<Game>();
    }

    protected virtual void Update() {
    }

    public virtual void OnLeftClick() {
    }

    public virtual void OnRightClick() {
    }

    public void OnMouseHover() {
        GetComponent<Renderer>().material.EnableKeyword("_EMISSION"); // Highlight
    }

    public void OnMouseUnHover() {
        GetComponent<Renderer>().material.DisableKeyword("_EMISSION");
    }

    public void OpenInventory() {
        game.inventoryUIManager.OpenCloseInventory(GetComponent<Inventory>());
    }
}
