using System.Collections.Generic;
using UnityEngine;

public class Game : MonoBehaviour {
    // **** Holds the game settings and the references that the other scripts look up ****

    public int seed = -1; // -1 creates a random world
    public ObjectPrefabs[] objectPrefabs; // Objects that world generation spawns

    public Camera mainCamera;
    public ObjectPlacementManager objectPlacementManager;
    public Hotbar hotbar;
    public InventoryUIManager inventoryUIManager;

    // Unity cannot serialise a dictionary, so the spawnable prefabs are set as a list and looked up by key
    public List<SpawnablePrefab> spawnables = new List<SpawnablePrefab>();
    public Dictionary<string, GameObject> spawnablePrefabs = new Dictionary<string, GameObject>();

    public GameObject player;
    public World world;

    private void Awake() {
        foreach (SpawnablePrefab spawnable in spawnables) {
            spawnablePrefabs[spawnable.key] = spawnable.prefab;
        }
    }

    // Each fixed step is an ingame 'tick'
    private void FixedUpdate() {
        if (world)
            world.TickUpdate();

        if (player)
            player.GetComponent<Player>().TickUpdate();
    }

    public void SetWorld(GameObject world) {
        this.world = world.GetComponent<World>();
    }

    // Called by the local player when it joins: it is put at the world's spawn point
    public void SetPlayer(GameObject player) {
        this.player = player;

        Player playerScript = player.GetComponent<Player>();
        playerScript.SetSpawnPoint(world.defaultSpawnPoint);
        playerScript.SpawnPlayer();
    }
}

[System.Serializable]
public class SpawnablePrefab {
    public string key;
    public GameObject prefab;
}
