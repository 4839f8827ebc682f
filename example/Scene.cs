/*
 * Builds in code the prefabs and scene objects that the game's scripts look up, and wires every
 * reference by field before anything wakes. Prefabs hang under the inactive Prefabs object, so
 * their own scripts never wake and only their clones do. Scene roots are made inactive by Root,
 * collected in roots, and switched on together at the end, so every Awake and OnEnable sees its
 * references already set. The order of steps matters wherever one step reads another's result; for
 * example, Panel reads game and inventoryUIManager.cursor.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

// The scene and the prefabs that Unity would load, built in code: only the objects, components, values and
// references that the scripts look up or bind, and nothing for looks.
public class Scene
{
    public Game game;
    public World world;
    public GameObject playerPrefab;
    public Hotbar hotbar;
    public InventoryUIManager inventoryUIManager;

    private GameObject prefabs;
    private List<GameObject> roots = new List<GameObject>();

    public Scene(int seed)
    {
        // Clearing the engine's lists and the Resources registry first removes any earlier scene,
        // so a new seed starts from an empty world.
        Host.NewScene();
        // A prefab is kept under an inactive parent, so it never wakes or updates
        prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);

        GameObject chunk = Prefab("Chunk");
        chunk.layer = 3;
        Chunk chunkScript = chunk.AddComponent<Chunk>();
        chunk.AddComponent<MeshRenderer>();
        chunk.AddComponent<MeshFilter>();
        chunk.AddComponent<MeshCollider>();
        chunk.AddComponent<NetworkIdentity>();
        // Chunk's fields point at its own children, so each cloned chunk gets references to its
        // own copies, because cloning remaps references that fall inside the cloned hierarchy.
        chunkScript.heightMapMeshFilter = Child(chunk, "HeightMap").AddComponent<MeshFilter>();
        chunkScript.waterPlane = Child(chunk, "WaterPlane");
        chunkScript.splatMapBackground = Child(chunk, "SplatMapBackground");
        chunkScript.splatMapBackgroundRender = Child(chunk, "SplatMapBackgroundRender");
        chunkScript.splatMapBackgroundRender.AddComponent<RawImage>();
        chunkScript.splatCam = Child(chunk, "SplatCam");
        chunkScript.splatCam.AddComponent<Camera>();

        playerPrefab = Prefab("Player");
        Player player = playerPrefab.AddComponent<Player>();
        playerPrefab.AddComponent<Inventory>();
        playerPrefab.AddComponent<Rigidbody>();
        playerPrefab.AddComponent<ChunkObject>().objectType = "player";
        playerPrefab.AddComponent<NetworkIdentity>();
        // The equipment inventory sits on a child object, apart from the Inventory on the player
        // object itself.
        player.equipmentInventory = Child(playerPrefab, "Equipment").AddComponent<Inventory>();
        player.splatBrush = Child(playerPrefab, "SplatBrush").AddComponent<ParticleSystem>();

        // Spawnable puts the collider's base at the object's origin: the campfire's height of 0.5
        // gives a center at y 0.25, so the box spans y 0 to 0.5.
        GameObject campfire = Spawnable("campfire", new Vector3(1, 0.5f, 1));
        campfire.tag = "Fire";
        campfire.GetComponent<ChunkObject>().spawnNormal = true;
        campfire.AddComponent<FireSource>().temperature = 300;
        GameObject standingTorch = Spawnable("standingTorch", new Vector3(0.3f, 2, 0.3f));
        standingTorch.tag = "Fire";
        standingTorch.AddComponent<FireSource>().warmthDistance = 2;
        GameObject smallChest = Spawnable("smallChest", new Vector3(1, 0.8f, 0.6f));
        smallChest.AddComponent<StorageContainer>();
        Inventory chestInventory = smallChest.AddComponent<Inventory>();
        chestInventory.size = 10;
        chestInventory.title = "Small Chest";

        GameObject tree = Spawnable("pineTree", new Vector3(1, 4, 1));
        GameObject bush = Spawnable("bush", new Vector3(1, 1, 1));
        SpawnRules treeRules = new SpawnRules { threshold = 0.7f, spawnRelations = new SpawnRelation[0] };
        // The bush relation names the prefabType string 'tree', which is the same key the tree
        // entry gets on Game below.
        SpawnRules bushRules = new SpawnRules { threshold = 0.65f, spawnNormal = true, spawnRelations = new[] { new SpawnRelation { prefabType = "tree", maxDistance = 3 } } };

        GameObject itemObject = Prefab("ItemObject");
        itemObject.AddComponent<ItemObject>();
        itemObject.AddComponent<NetworkIdentity>();
        // Resources.Load finds the item prefab under this path only after this line, and NewScene
        // clears the registry again.
        Resources.registered["ItemObjectPrefab"] = itemObject;

        // Scene objects wake once all their references are set, as when Unity loads a scene
        game = Root("Game").AddComponent<Game>();
        game.seed = seed;
        game.objectPrefabs = new[] {
            new ObjectPrefabs { prefabType = "tree", spawnRules = treeRules, prefabs = new[] { new ObjectPrefab { prefab = tree } } },
            new ObjectPrefabs { prefabType = "bush", spawnRules = bushRules, prefabs = new[] { new ObjectPrefab { prefab = bush } } }
        };
        game.spawnables.Add(new SpawnablePrefab { key = "campfire", prefab = campfire });
        game.spawnables.Add(new SpawnablePrefab { key = "standingTorch", prefab = standingTorch });
        game.spawnables.Add(new SpawnablePrefab { key = "smallChest", prefab = smallChest });

        GameObject worldObject = Root("World");
        world = worldObject.AddComponent<World>();
        worldObject.AddComponent<NetworkIdentity>();
        world.chunkPrefab = chunk;

        Root("SunLight").AddComponent<Light>();
        GameObject mainCamera = Root("Main Camera");
        mainCamera.tag = "MainCamera";
        game.mainCamera = mainCamera.AddComponent<Camera>();
        Root("MountainSkybox");
        foreach (string fx in new[] { "SnowFX", "WindFX1", "WindFX2" }) Root(fx).AddComponent<ParticleSystem>();

        GameObject hud = Root("HUD");
        Child(hud, "HealthLabel").AddComponent<Text>();
        foreach (string bar in new[] { "HealthBar", "StaminaBar", "WarmthBar", "FoodBar" }) Child(hud, bar).AddComponent<Slider>();

        game.objectPlacementManager = Root("ObjectPlacementManager").AddComponent<ObjectPlacementManager>();
        game.objectPlacementManager.game = game;

        GameObject inventoryUI = Root("InventoryUI");
        inventoryUIManager = game.inventoryUIManager = inventoryUI.AddComponent<InventoryUIManager>();
        inventoryUIManager.game = game;
        // The cursor must be set before the panels below, because Panel copies
        // inventoryUIManager.cursor into every slot it makes.
        inventoryUIManager.cursor = Child(inventoryUI, "Cursor").AddComponent<Cursor>();
        inventoryUIManager.inventoryWindow = Child(inventoryUI, "InventoryWindow");
        inventoryUIManager.equipmentUI = Panel(Child(inventoryUIManager.inventoryWindow, "EquipmentPanel"), 6);
        inventoryUIManager.containerUI = Panel(Child(inventoryUIManager.inventoryWindow, "ContainerPanel"), 10);
        // The window is turned off while its root is still inactive, so activating the root later
        // skips the window, and its panels stay asleep until the window is opened.
        inventoryUIManager.inventoryWindow.SetActive(false);

        GameObject hotbarObject = Root("Hotbar");
        hotbar = game.hotbar = hotbarObject.AddComponent<Hotbar>();
        hotbar.game = game;
        hotbar.containerUI = Panel(hotbarObject, PlayerData.defaultHotbarSize);

        // Roots wake in creation order, Game first and Hotbar last, each together with those of
        // its children that are active.
        foreach (GameObject root in roots) root.SetActive(true);
    }

    private GameObject Prefab(string name)
    {
        GameObject obj = new GameObject(name);
        // Under the inactive Prefabs parent the object is never active in the hierarchy, so
        // components added to it later are not woken.
        obj.transform.SetParent(prefabs.transform);
        return obj;
    }

    private GameObject Root(string name)
    {
        GameObject obj = new GameObject(name);
        // The object is deactivated before any component is added, so AddComponent does not wake
        // them until the end of the constructor.
        obj.SetActive(false);
        roots.Add(obj);
        return obj;
    }

    private static GameObject Child(GameObject parent, string name)
    {
        GameObject obj = new GameObject(name);
        // A child shares its parent's activity, so children of prefabs and of inactive roots stay
        // asleep too.
        obj.transform.SetParent(parent.transform);
        return obj;
    }

    // A placeable or generated object: a ChunkObject with a renderer and a box collider resting on its base
    private GameObject Spawnable(string name, Vector3 size)
    {
        GameObject obj = Prefab(name);
        obj.AddComponent<ChunkObject>().objectType = name;
        obj.AddComponent<NetworkIdentity>();
        obj.AddComponent<MeshRenderer>();
        BoxCollider box = obj.AddComponent<BoxCollider>();
        box.size = size;
        box.center = new Vector3(0, size.y / 2, 0);
        return obj;
    }

    private ContainerUI Panel(GameObject panel, int slotCount)
    {
        ContainerUI containerUI = panel.AddComponent<ContainerUI>();
        for (int i = 0; i < slotCount; i++)
        {
            GameObject slotObject = Child(panel, "Slot " + i);
            InventorySlot slot = slotObject.AddComponent<InventorySlot>();
            // Each slot gets its own Image icon and a Count child with a Text, and slots are
            // listed in index order, matching the positions that ContainerUI.UpdateUI reads from
            // the inventory list.
            slot.game = game;
            slot.cursor = inventoryUIManager.cursor;
            slot.itemIcon = slotObject.AddComponent<Image>();
            slot.itemCountText = Child(slotObject, "Count").AddComponent<Text>();
            containerUI.slots.Add(slot);
        }
        return containerUI;
    }
}
