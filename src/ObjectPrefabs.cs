using UnityEngine;

// The prefabs of one kind of object that world generation spawns, with the rules of where it spawns
[System.Serializable]
public class ObjectPrefabs {
    public string prefabType;
    public SpawnRules spawnRules;
    public ObjectPrefab[] prefabs;
}

[System.Serializable]
public class ObjectPrefab {
    public GameObject prefab;
}

// Offset into the perlin noise, so that each layer and object gets different values
public struct Offset {
    public int offsetX;
    public int offsetZ;
}
