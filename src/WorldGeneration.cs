/*
 * Produces terrain heights and object placements that depend only on one seed, so server and
 * clients build identical chunks. InitializeWorldGeneration seeds Unity's Random and draws fixed
 * noise offsets, one for each of four terrain layers and one per object prefab set; it must run
 * before GenerateHeight or TrySpawnObjects. GenerateHeight blends the Perlin layers into a height
 * for one point. TrySpawnObjects walks the prefab sets in order and lets TrySpawnObject decide for
 * each point, from noise, height limits and spawn relations, whether to place an instance.
 */
using System.Collections.Generic;
using UnityEngine;

// Static functions that are used when generating the world.
// These cannot dynamically change, as WorldGeneration needs to be synced between both the server and the clients.
public static class WorldGeneration {

    /// <summary>
    /// Indexed in parallel with objectOffsets: prefab set i always uses offset i.
    /// </summary>
    private static ObjectPrefabs[] objectPrefabs; // Prefabs to spawn on generation

    private static Offset[] objectOffsets; // Offset for each object (for different random perlin-noise values)

    /// <summary>
    /// Four entries, one for each terrain layer used by GenerateHeight, in the order DefaultLayer,
    /// DefaultLayer2, HillsLayer, RandomOffsetLayer.
    /// </summary>
    private static Offset[] terrainOffsets;

    /// ---------------  Terrain Generation ------------------
    public static int seed = 0;
    public static float baseElevation = 20.0f; // Used for spacing out perlin-noise
    /// <summary>
    /// GenerateHeight adds surface detail only where the height is above this level plus 0.15.
    /// </summary>
    public static float waterLevel = 21f; // The y position where the water is at
    public static float step = 0.25f; // How large the 'stepping' values are (controls steepness of hills)
    /// <summary>
    /// Guards GenerateHeight against running before the offsets exist.
    /// </summary>
    private static bool initialized = false;

    // Initialize world generation with the same settings and seed between both the server and client
    public static void InitializeWorldGeneration(int thisSeed, ObjectPrefabs[] prefabs) {
        seed = thisSeed;
        // Reseeds Unity's global Random so every following draw repeats for the same seed. The
        // order of draws (terrain offsets, then object offsets) and the prefab count must match on
        // server and client, or every offset shifts.
        Random.InitState(seed);

        // Initialize object offsets
        objectPrefabs = prefabs;

        // Generate world offsets (for different perlin noise for different layers)
        terrainOffsets = new Offset[4];
        
        objectOffsets = new Offset[prefabs.Length];

        // Create terrain offsets
        for (int i = 0; i < terrainOffsets.Length; i ++) {
            Offset newOffset;
            // Int Range excludes the maximum, so each offset is 0..999999; adding it to x and z
            // moves each layer to a different region of the noise field.
            newOffset.offsetX = Random.Range(0, 1000000);
            newOffset.offsetZ = Random.Range(0, 1000000);
            terrainOffsets[i] = newOffset;
        }

        // Create object offsets
        for (int i = 0; i < objectOffsets.Length; i++) {
            Offset newOffset;
            newOffset.offsetX = Random.Range(0, 1000000);
            newOffset.offsetZ = Random.Range(0, 1000000);
            objectOffsets[i] = newOffset;
        }

        initialized = true;

        Debug.Log("Initialized world generator");
    }

    // Generate the height of a given block on the terrain
    public static float GenerateHeight(Vector3 pos) {
        
        if (!initialized) {
            Debug.Log("Error: Tried to generate world without initializing the generator.");
            // Returns 0 instead of throwing, so an uninitialized generator yields flat terrain at
            // height 0.
            return 0f;
        }
        

        // Create the raw terrain layers
        float height = DefaultLayer(pos);
        // Worked range: DefaultLayer gives about 20 to 21.5 and DefaultLayer2 about 0.877 to
        // 1.128, so the product lies roughly between 17.5 and 24.3 before hills are added.
        height *= DefaultLayer2(pos);
        
        height += HillsLayer(pos);
        
        // Add some randomness to the terrain, only on land (so that the water is smooth)
        if (height > waterLevel + 0.15f) {
            // Adds about 0 to 0.25 of fine noise; heights at or below 21.15 skip it.
            height += RandomOffsetLayer(pos);
        }

        return height;
    }

    
    // TERRAIN LAYERS //
    private static float DefaultLayer(Vector3 pos) {
        // Low-frequency noise (scale 0.025) scaled by 1.5 on top of baseElevation.
        return ( Mathf.PerlinNoise((pos.x + terrainOffsets[0].offsetX) * 0.025f, (pos.z + terrainOffsets[0].offsetZ) * 0.025f) * (1.5f) + baseElevation);
    }

    private static float DefaultLayer2(Vector3 pos) {
        return (Mathf.PerlinNoise((pos.x + terrainOffsets[1].offsetX) * 0.02f, (pos.z + terrainOffsets[1].offsetZ) * 0.02f) / 4f + 0.875f) * 1.0025f;
    }

    private static float HillsLayer(Vector3 pos) {
        // The atan turns the noise into a soft step: noise 0 gives about -0.13, noise 0.6 gives
        // 6.9 and noise 1 about 13.5, so hills rise steeply as the noise crosses 0.6.
        return 5 * (1.38f + Mathf.Atan((40f * Mathf.PerlinNoise((pos.x + terrainOffsets[2].offsetX) * 0.005f, (pos.z + terrainOffsets[2].offsetZ) * 0.005f) - 24f) / (4f)));
    }

    private static float RandomOffsetLayer(Vector3 pos) {
        // High-frequency detail (scale 0.25), at most about 0.25 high.
        return (Mathf.PerlinNoise((pos.x + terrainOffsets[3].offsetX) * 0.25f, (pos.z + terrainOffsets[3].offsetZ) * 0.25f) / (4f));
    }


    /// -------------- Object Generation ----------------

    // Try to spawn objects at given position (returns a list of objects spawned)
    public static List<GameObject> TrySpawnObjects(List<Vector3> spawnPoints, List<GameObject> nearbyObjects, /* List of nearby objects used for spawn relations rule */ Collider collider) {
        List<GameObject> spawnedObjects = new List<GameObject>();

        // Ignore abiguous spawn points to prevent too many objects from spawning
        List<Vector3> validSpawnpoints = new List<Vector3>();

        // Loop through each object type
        for (int i = 0; i < objectPrefabs.Length; i++) {
            // Prefab sets are tried in array order, so an earlier set claims a spawn point first
            // and later sets skip it through validSpawnpoints; each point gets at most one object.
            foreach(Vector3 spawnPoint in spawnPoints) {
                if(!validSpawnpoints.Contains(spawnPoint)) {
                    GameObject result = TrySpawnObject(spawnPoint, objectPrefabs[i], objectOffsets[i], nearbyObjects, collider);
                    if(result != null) {
                        spawnedObjects.Add(result);
                        // New objects are appended to the caller's nearbyObjects list, so the
                        // spawn relations of later sets can refer to them.
                        nearbyObjects.Add(result);
                        validSpawnpoints.Add(spawnPoint);
                    }
                }
            }
        }

        return spawnedObjects;
    }

    // Try to spawn an object, using the spawnRules set to determine how likely thte object is to spawn
    private static GameObject TrySpawnObject(Vector3 pos, ObjectPrefabs prefabs, Offset offset, /* Nearby objects of this chunk. Used for spawn relation rules (to spawn on, or near each other */ List<GameObject> nearbyObjects, Collider collider) {
        // A minHeight or maxHeight of -1 disables that bound; a set with no prefabs never spawns.
        SpawnRules spawnRule = prefabs.spawnRules;

        // Set height limit that object can be spawned at
        if (prefabs.prefabs.Length == 0 || (spawnRule.minHeight != -1 && pos.y < spawnRule.minHeight) || (spawnRule.maxHeight != -1 && pos.y > spawnRule.maxHeight)) {
            return null;
        }

        // Create value (from 0 to 1) based on perlin noise. Then, check with threshold to see if the object should spawn on this position / at this time
        // Try to generate more random results:
        // Value 1 is the one ment to be more 'random', using the seed. It's essentially perlin noise*10000000, which changes if the seed changes the OG perlin noise.
        float value = (Mathf.PerlinNoise((pos.x + offset.offsetX) * spawnRule.scale, (pos.z + offset.offsetZ) * spawnRule.scale) + Mathf.PerlinNoise((pos.x + offset.offsetX + (1024)) * (spawnRule.scale + 0.05f), (pos.z + offset.offsetZ + 2048) * (spawnRule.scale+0.05f)))/2;
        double value1 = value*10000000d - (int)(value*10000000d); // In double precision: at this size a float keeps no fraction
        // The mean of two noise samples (about 0..1) must pass threshold, and value1, the
        // fractional part of value times 10000000, must exceed 1-density; with density 0.1 only
        // value1 above 0.9 passes.
        if (value > spawnRule.threshold && value1 > 1-spawnRule.density) {
            // Seeding from value makes the jitter, rotation and prefab choice below repeat for the
            // same position and seed on server and client; it also replaces the global Random
            // state for later callers.
            Random.InitState((int)(value*10000000)); // Create a random seed for each object
            // Range(0, 100) yields 0..99, so the jitter is 0 to 0.99 units in x and z.
            float xOffset = Random.Range(0, 100) / 100f; // Only change the object slightly, so that it is still relativly the same
            float zOffset = Random.Range(0, 100) / 100f;

            float yPos = pos.y;
            RaycastHit hitInfo;
            // The ray starts 1 unit above pos and reaches 8 units down, so ground between pos.y+1
            // and pos.y-7 is found; on a miss yPos keeps pos.y.
            Ray ray = new Ray(new Vector3(pos.x + xOffset, pos.y+1, pos.z + zOffset), Vector3.down);
            if (collider.Raycast(ray, out hitInfo, 8.0f)) {
                // Hit the object. Update yPos position
                yPos = hitInfo.point.y;
            }
            else {
                Debug.Log("Hit point failed: " + (pos.x + xOffset) + " " + pos.y + " " + (pos.z + zOffset));
                hitInfo.normal = Vector3.up; // No ground was hit, so the object stays upright
            }

            // Whole degrees from 0 to 359 around the y axis.
            float rotation = Random.Range(0, 360);
            // Maps 0..999 evenly onto the prefab list: with 3 prefabs the divisor is 333.33, so
            // 0..333 gives 0, 334..666 gives 1 and 667..999 gives 2.
            int prefabIndex = (int)(Random.Range(0, 1000) / (1000.0f / prefabs.prefabs.Length));
            // Lowered by 0.025 so the object sits slightly into the ground.
            Vector3 spawnPos = new Vector3(pos.x + xOffset, yPos - 0.025f, pos.z + zOffset);
            Vector3 spawnRot = new Vector3(0f, rotation, 0f);

            // Check spawn relations for the object (object should it spawn on? Hover over it?
            if (!spawnRule.ignoreSpawnRelations) {
                // Every relation must be met by at least one nearby object of its prefabType whose
                // flat distance lies within minDistance..maxDistance, where -1 leaves that bound
                // open; one unmet relation cancels the spawn.
                foreach(SpawnRelation spawnRelation in spawnRule.spawnRelations) {
                    bool valid = false;
                    foreach (GameObject nearby in nearbyObjects) {
                        float distance = GetDistanceBetweenPositions(spawnPos, nearby.transform.position);
                        if (spawnRelation.prefabType == nearby.GetComponent<ChunkObject>().objectType) {
                            if (spawnRelation.minDistance == -1 || distance >= spawnRelation.minDistance) {
                                if (spawnRelation.maxDistance == -1 || distance <= spawnRelation.maxDistance) {
                                    valid = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!valid) {
                        return null;
                    }
                }
            }

            if (prefabIndex >= prefabs.prefabs.Length) {
                Debug.LogError("Error with prefab index: " + prefabIndex + "/" + prefabs.prefabs.Length); // Some issue with prefab index?
            }

            GameObject finalPrefab = prefabs.prefabs[prefabIndex].prefab;
            GameObject newObject = Object.Instantiate(finalPrefab, spawnPos, Quaternion.Euler(spawnRot));

            if (spawnRule.spawnNormal) {
                // Tilts the object so its up axis follows the surface normal while keeping the yaw
                // applied at Instantiate; on a miss the normal is up, so nothing tilts.
                newObject.transform.rotation = Quaternion.FromToRotation(newObject.transform.up, hitInfo.normal) * newObject.transform.rotation;
            }

            newObject.name = finalPrefab.name;
            // Tags the instance with its set's type so later spawn relation checks can match it.
            newObject.GetComponent<ChunkObject>().objectType = prefabs.prefabType;
            return newObject;
        }

        return null;
    }

    // Get the distance (only used for vectors that both have the same y value) between two different positions
    private static float GetDistanceBetweenPositions(Vector3 vector1, Vector3 vector2) {
        // Ignores y, so objects at different heights count as close if they are close on the
        // ground plane.
        Vector2 v1 = new Vector2(vector1.x, vector1.z);
        Vector2 v2 = new Vector2(vector2.x, vector2.z);
        return Vector2.Distance(v1, v2);
    }
}
