using UnityEngine;

/// <summary>
/// Groups the settings that say where a prefab may spawn: height band, slope range, scale, density
/// and threshold, distance to water, surface alignment and distance rules relative to other prefab
/// types. Several limits default to -1.
/// </summary>
[System.Serializable]
public class SpawnRules {
    public float minHeight = 22;
    public float maxHeight = -1;
    public float maxSlope = 0.5f;
    public float minSlope;
    public float scale = 0.5f;
    public float density = 0.25f; // Range from 0 to 100
    public float threshold = 0.6f; // Range from 0 to 1
    public float minDistanceWater = -1;
    public float maxDistanceWater = -1;
    public bool spawnNormal;
    public bool ignoreSpawnRelations;
    public SpawnRelation[] spawnRelations;
}

[System.Serializable]
public class SpawnRelation {
    public string prefabType;
    public bool cannotSpawn;
    public float minDistance = -1;
    public float maxDistance = -1;
}
