/*
 * Runs the game without a window, as the host: the constructor builds the scene, starts the
 * server, runs frames until the world is ready, then spawns the player for the local connection.
 * Frame puts one frame's input into the static Input sets, runs Host.RunFrame and clears them, so
 * keys, buttons and axes last exactly one frame while Input.mousePosition stays until changed. Run
 * turns a typed line into frames with input and returns null when the command only acts, or text
 * for an error or the hud command. Hud reads back what the UI components and nearby objects show.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The host's part, which Unity and Mirror's NetworkManager would do: it builds the scene, starts the host,
// spawns the local player once the world is ready, and runs the typed commands as the player's input.
public class GameHost
{
    public Scene scene;
    public GameObject player;

    public GameHost(int seed)
    {
        scene = new Scene(seed);
        NetworkServer.StartHost();
        while (!scene.world.isReady) Frame();
        player = UnityEngine.Object.Instantiate(scene.playerPrefab);
        NetworkServer.AddPlayerForConnection(NetworkServer.localConnection, player);
        // This extra frame gives the freshly woken player and its components their Start call
        // before any command runs.
        Frame();
    }

    // One frame of 0.02 s, with what is pressed in it
    public void Frame(string key = null, int mouseButton = -1, string axis = null, float axisValue = 0)
    {
        if (key != null) Input.keys.Add(key);
        if (mouseButton >= 0) Input.mouseButtons.Add(mouseButton);
        if (axis != null) Input.axes[axis] = axisValue;
        Host.RunFrame();
        // Clearing after the frame keeps a pressed key from counting again next frame, since the
        // stub's GetKey and GetKeyDown read the same set.
        Input.keys.Clear();
        Input.mouseButtons.Clear();
        Input.axes.Clear();
    }

    public string Run(string line)
    {
        try
        {
            return Execute(line);
        }
        catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentOutOfRangeException)
        {
            return "Unknown command: " + line;
        }
    }

    private string Execute(string line)
    {
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string command = words.Length > 0 ? words[0] : "";
        switch (command)
        {
            case "frames" when words.Length == 2:
                for (int i = int.Parse(words[1]); i > 0; i--) Frame();
                return null;
            case "key" when words.Length == 2:
                Frame(key: words[1]);
                return null;
            case "move" when words.Length == 4:
                // For 'move 1 -1 3' this runs three frames, each with Horizontal 1 and Vertical
                // -1; Horizontal is set again on every pass because Frame clears all axes.
                for (int i = int.Parse(words[3]); i > 0; i--)
                {
                    Input.axes["Horizontal"] = Number(words[1]);
                    Frame(axis: "Vertical", axisValue: Number(words[2]));
                }
                return null;
            case "mouse" when words.Length == 3:
                // The position stays in Input.mousePosition after the frame, unlike keys and axes.
                Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
                Frame();
                return null;
            case "click" when words.Length == 2:
                Frame(mouseButton: int.Parse(words[1]));
                return null;
            case "scroll" when words.Length == 2:
                Frame(axis: "Mouse ScrollWheel", axisValue: Number(words[1]));
                return null;
            case "slot" when words.Length == 4:
                // The words are panel name, slot index and button number, so 'slot equipment 2 1'
                // right-clicks slot 2 of the equipment panel.
                InventorySlot slot = Panel(words[1]).slots[int.Parse(words[2])];
                // Unity's event system only reaches slots that are shown
                if (!slot.gameObject.activeInHierarchy) return "That slot is not shown";
                slot.OnPointerDown(new PointerEventData { button = (PointerEventData.InputButton)int.Parse(words[3]) });
                Frame();
                return null;
            case "hud":
                return Hud();
            default:
                return "Unknown command: " + line;
        }
    }

    /// <summary>
    /// Any name other than hotbar or equipment selects the container panel.
    /// </summary>
    public ContainerUI Panel(string name)
    {
        if (name == "hotbar") return scene.hotbar.containerUI;
        return name == "equipment" ? scene.inventoryUIManager.equipmentUI : scene.inventoryUIManager.containerUI;
    }

    private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

    // What the screen shows
    public string Hud()
    {
        StringBuilder hud = new StringBuilder();
        hud.AppendLine("Health label: " + GameObject.Find("HealthLabel").GetComponent<Text>().text);
        foreach (string bar in new[] { "HealthBar", "StaminaBar", "WarmthBar", "FoodBar" })
        {
            hud.Append(bar + " " + GameObject.Find(bar).GetComponent<Slider>().value.ToString("F2", CultureInfo.InvariantCulture) + "  ");
        }
        hud.AppendLine();
        hud.AppendLine("Hotbar (selected slot " + scene.hotbar.selectedSlot + "): " + Slots(scene.hotbar.containerUI));
        bool open = scene.inventoryUIManager.inventoryWindow.activeSelf;
        hud.AppendLine("Inventory window: " + (open ? "open" : "closed"));
        if (open)
        {
            hud.AppendLine("  Equipment: " + Slots(scene.inventoryUIManager.equipmentUI));
            ContainerUI container = scene.inventoryUIManager.containerUI;
            if (container.gameObject.activeSelf) hud.AppendLine("  " + container.inventory.title + ": " + Slots(container));
        }
        Item held = scene.inventoryUIManager.cursor.placeholder;
        hud.AppendLine("Cursor: " + (held.IsNull() ? "empty" : "holding " + held.instanceData.count + " of slot " + held.slot.index + " (" + held.GetInventory().title + ")"));
        hud.AppendLine("Player: " + player.transform.position + " in " + player.transform.parent.name);
        foreach (GameObject obj in scene.world.RequestNearbyObjects(player.transform.position, 5))
        {
            if (obj == player) continue;
            // An object counts as highlighted when its renderer's material has the _EMISSION
            // keyword; an object without a Renderer counts as not highlighted.
            bool highlighted = obj.GetComponent<Renderer>() && obj.GetComponent<Renderer>().material.IsKeywordEnabled("_EMISSION");
            hud.AppendLine("  Nearby: " + obj.name + " " + obj.transform.position + (highlighted ? " highlighted" : " not highlighted"));
        }
        return hud.ToString().TrimEnd();
    }

    // Each shown slot: its count, * when faded (picked up by the cursor), - when empty
    private static string Slots(ContainerUI containerUI)
    {
        List<string> slots = new List<string>();
        foreach (InventorySlot slot in containerUI.slots)
        {
            // This checks activeSelf rather than activeInHierarchy, so a slot hidden by its own
            // flag is skipped whatever state its panel is in.
            if (!slot.gameObject.activeSelf) continue;
            // A panel of four with counts 3 and 1, where the second is picked up, prints [3 1* -
            // -].
            slots.Add(!slot.itemIcon.enabled ? "-" : slot.item.instanceData.count + (slot.itemIcon.color.a < 1 ? "*" : ""));
        }
        return "[" + string.Join(" ", slots) + "]";
    }
}
