/*
 * Tests world generation, survival stats, placement and interaction by building a GameHost from a
 * seed and replaying text input commands (frames, key, mouse, click, scroll, move) through its
 * chained Do and Run methods. Each test starts a fresh host and inspects the chunk dictionary,
 * chunk meshes, chunk object lists, the player component and HUD objects found by name. The tests
 * rely on scene-wide lookups such as GameObject.Find and Camera.main and on static WorldGeneration
 * calls, which is why test parallelization is disabled for the assembly.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WorldTests
{
    // J1: the host makes 81 chunks around (0,0) from the seed, each a 33 x 33-vertex mesh; one seed, one world
    [Fact]
    public void WorldIsGeneratedFromTheSeed()
    {
        World world = new GameHost(42).scene.world;
        Assert.Equal(42, world.seed);
        Assert.Equal(81, world.chunks.Count);
        Vector3[] vertices = Vertices(world, 4, -4);
        Assert.Equal(33 * 33, vertices.Length);
        // Chunk (4,-4) starts at world (128, -128), so chunks are 32 units wide. Vertices are
        // stored row by row along z: index 7 * 33 + 5 is x offset 5 and z offset 7, and its height
        // must equal GenerateHeight at (133, 0, -121).
        Assert.Equal(WorldGeneration.GenerateHeight(new Vector3(128 + 5, 0, -128 + 7)), vertices[7 * 33 + 5].y);

        // Index 500 is 15 * 33 + 5, so x offset 5 and z offset 15. These two sampled heights
        // fingerprint the chunk so it can be compared with the same chunk from another host.
        float[] heights = { vertices[0].y, vertices[500].y };
        vertices = Vertices(new GameHost(42).scene.world, 4, -4);
        Assert.Equal(heights, new[] { vertices[0].y, vertices[500].y });
        // A different seed must change at least one of the two sampled heights.
        vertices = Vertices(new GameHost(7).scene.world, 4, -4);
        Assert.NotEqual(heights, new[] { vertices[0].y, vertices[500].y });
    }

    // J2: the border normals of neighbouring chunks are blended to the same values
    [Fact]
    public void ChunkSeamsHaveTheSameNormals()
    {
        World world = new GameHost(42).scene.world;
        Vector3[] chunk = Normals(world, 0, 0), right = Normals(world, 1, 0), below = Normals(world, 0, -1);
        // Corners at 0 and 32 are left out, so only the 31 inner border vertices of each edge are
        // compared.
        for (int i = 1; i < 32; i++)
        {
            // i * 33 + 32 is the last column of row i, which lies on the same edge as column 0 of
            // the chunk to the right.
            Assert.Equal(chunk[i * 33 + 32], right[i * 33]);
            // Row 0 of this chunk (its low-z edge) meets row 32 of the chunk at z - 1.
            Assert.Equal(chunk[i], below[32 * 33 + i]);
        }
    }

    // J3: each kind spawns where its rules allow, resting on the terrain, held by its chunk
    [Fact]
    public void GeneratedObjectsFollowTheirRulesAndRestOnTheTerrain()
    {
        World world = new GameHost(42).scene.world;
        List<GameObject> trees = new List<GameObject>(), bushes = new List<GameObject>();
        foreach (GameObject chunkObject in world.chunks.Values)
        {
            Chunk chunk = chunkObject.GetComponent<Chunk>();
            foreach (GameObject obj in chunk.GetObjects())
            {
                string type = obj.GetComponent<ChunkObject>().objectType;
                // The player also sits in a chunk's object list, so it is skipped here.
                if (type == "player") continue;
                (type == "tree" ? trees : bushes).Add(obj);
                Vector3 pos = obj.transform.position;
                Assert.Equal(chunkObject.transform, obj.transform.parent);
                // Objects are expected to sit 0.025 below the sampled ground height, within 0.01
                // either way.
                Assert.InRange(pos.y - Play.Ground(pos) + 0.025f, -0.01f, 0.01f);
                // The spawn cell's height is read from the chunk's heightmap at the floored local
                // x and z, and it must be at least 22.
                Assert.True(chunk.GetHeightValue(Mathf.FloorToInt(pos.x - chunk.position.x), Mathf.FloorToInt(pos.z - chunk.position.z)) >= 22);
            }
        }
        Assert.NotEmpty(trees);
        Assert.NotEmpty(bushes);
        foreach (GameObject bush in bushes)
        {
            // Every bush needs some tree within 3 units on the horizontal plane.
            Assert.Contains(trees, tree => Distance2D(tree.transform.position, bush.transform.position) <= 3);
        }
    }

    [Fact]
    public void SpawnRulesKeepHeightLimitsAndRelations()
    {
        GameHost host = new GameHost(42);
        Chunk chunk = host.scene.world.GetChunkFromCoord(new ChunkCoord(0, 0)).GetComponent<Chunk>();
        GameObject prefab = host.scene.game.objectPrefabs[0].prefabs[0].prefab;
        SpawnRules rules = new SpawnRules { minHeight = 25, maxHeight = 30, threshold = -1, density = 2, spawnRelations = new SpawnRelation[0] };
        ObjectPrefabs[] kinds = { new ObjectPrefabs { prefabType = "bush", spawnRules = rules, prefabs = new[] { new ObjectPrefab { prefab = prefab } } } };
        // Generation is reinitialised with only the test's bush kind, so only it can spawn from
        // here on.
        WorldGeneration.InitializeWorldGeneration(1, kinds);
        // Of the heights 20, 27 and 35, only 27 lies in the 25 to 30 range, so the single spawn
        // must be the point at x 6.
        List<Vector3> points = new List<Vector3> { new Vector3(5, 20, 5), new Vector3(6, 27, 6), new Vector3(7, 35, 7) };
        GameObject spawned = Assert.Single(WorldGeneration.TrySpawnObjects(points, new List<GameObject>(), chunk.meshCollider));
        Assert.Equal(6, Mathf.FloorToInt(spawned.transform.position.x));
        Assert.Equal("bush", spawned.GetComponent<ChunkObject>().objectType);

        // A bush needs a tree between 1.5 and 4 units away
        rules.minHeight = -1;
        // maxHeight stays 30, so every point at y 20 now passes the height check. The points are
        // 0, 2 and 6 units from the tree at (10, 20, 10), and only the one at distance 2 falls
        // within 1.5 to 4, so it spawns at z 12.
        rules.spawnRelations = new[] { new SpawnRelation { prefabType = "tree", minDistance = 1.5f, maxDistance = 4 } };
        GameObject tree = Object.Instantiate(prefab, new Vector3(10, 20, 10), Quaternion.identity);
        tree.GetComponent<ChunkObject>().objectType = "tree";
        points = new List<Vector3> { new Vector3(10, 20, 10), new Vector3(10, 20, 12), new Vector3(10, 20, 16) };
        spawned = Assert.Single(WorldGeneration.TrySpawnObjects(points, new List<GameObject> { tree }, chunk.meshCollider));
        Assert.Equal(12, Mathf.FloorToInt(spawned.transform.position.z));
        // Without any tree in the existing-objects list, the relation cannot be met and nothing
        // spawns.
        Assert.Empty(WorldGeneration.TrySpawnObjects(points, new List<GameObject>(), chunk.meshCollider));
        rules.ignoreSpawnRelations = true;
        // With relations ignored, all three points spawn.
        Assert.Equal(3, WorldGeneration.TrySpawnObjects(points, new List<GameObject>(), chunk.meshCollider).Count);
    }

    // J4: the local player appears at the spawn point on the ground; the camera and effects follow it; the HUD shows it
    [Fact]
    public void LocalPlayerJoinsAtTheSpawnPoint()
    {
        // Ten frames let the player join and settle before the checks.
        GameHost host = new GameHost(42).Do("frames 10");
        Vector3 pos = host.player.transform.position;
        Assert.Equal(host.scene.world.defaultSpawnPoint.x, pos.x);
        Assert.Equal(host.scene.world.defaultSpawnPoint.z, pos.z);
        // The default spawn point (16, 16) is the middle of chunk (0,0).
        Assert.Equal(new Vector2(16, 16), new Vector2(pos.x, pos.z));
        Assert.Equal(Play.Ground(pos), pos.y, 2);
        // The camera and the snow effect are parented to the player, so they move with it.
        Assert.Equal(host.player.transform, Camera.main.transform.parent);
        Assert.Equal(host.player.transform, GameObject.Find("SnowFX").transform.parent);
        Assert.Equal("100 HP", GameObject.Find("HealthLabel").GetComponent<Text>().text);
        Assert.Equal(host.Player().temperature, Play.Bar("WarmthBar"));
        Assert.Equal(host.Player().food, Play.Bar("FoodBar"));
    }

    // J5: walking into another chunk makes the chunks that come into view and disables those that leave it
    [Fact]
    public void WalkingAcrossAChunkBorderMakesAndHidesChunks()
    {
        // The player walks in +x into chunk (1,0), which covers x 32 to 64. This moves the 9 x 9
        // view window from -4..4 to -3..5, which adds a new column of 9 chunks (81 + 9 = 90) and
        // disables column -4.
        GameHost host = new GameHost(42).Do("move 1 0 100");
        World world = host.scene.world;
        GameObject next = world.GetChunkFromCoord(new ChunkCoord(1, 0));
        Assert.InRange(host.player.transform.position.x, 35, 37);
        Assert.Equal(Play.Ground(host.player.transform.position), host.player.transform.position.y, 1);
        Assert.Equal(next.transform, host.player.transform.parent);
        Assert.Contains(host.player, next.GetComponent<Chunk>().GetObjects());
        Assert.Equal(90, world.chunks.Count);
        Assert.True(world.GetChunkFromCoord(new ChunkCoord(5, 0)).activeSelf);
        Assert.False(world.GetChunkFromCoord(new ChunkCoord(-4, 0)).activeSelf);

        // Walking back re-enables column -4 and disables column 5, and the player leaves chunk
        // (1,0)'s object list.
        host.Do("move -1 0 100");
        Assert.True(world.GetChunkFromCoord(new ChunkCoord(-4, 0)).activeSelf);
        Assert.False(world.GetChunkFromCoord(new ChunkCoord(5, 0)).activeSelf);
        Assert.DoesNotContain(host.player, next.GetComponent<Chunk>().GetObjects());

        float y = host.player.transform.position.y;
        // One space press followed by five frames must lift the player more than 0.2 above the
        // starting height.
        host.Do("key space", "frames 5");
        Assert.True(host.player.transform.position.y > y + 0.2f);
        for (int i = 0; i < 40; i++) host.Run("key space");
        Assert.True(host.player.transform.position.y < y + 2.5f); // Holding space jumps from the ground only
    }

    // J6: the body cools in the cold and warms by an active fire; food drains; the HUD shows it
    [Fact]
    public void BodyCoolsInTheColdAndWarmsByAFire()
    {
        GameHost host = new GameHost(42).Do("frames 50");
        Player player = host.Player();
        Assert.True(player.temperature < 77);
        Assert.True(player.food < 100);
        Assert.Equal(player.temperature, Play.Bar("WarmthBar"));
        float cold = player.temperature;
        // Key i starts a campfire ghost. With the mouse at (640, 360) the click places it near the
        // player, and after 50 frames the temperature has risen.
        host.Do("key i", "mouse 640 360", "click 0", "frames 50");
        Assert.True(player.temperature > cold);
    }

    [Fact]
    public void WaterWetsThePlayerWhoDriesFasterByAFire()
    {
        GameHost host = new GameHost(42);
        Player player = host.Player();
        Vector3 water = Vector3.zero;
        foreach (GameObject chunk in host.scene.world.chunks.Values)
        {
            foreach (Vector3 vertex in chunk.GetComponent<MeshFilter>().mesh.vertices)
            {
                // The scan keeps the last vertex found below water level, offset by its chunk's
                // position into world space.
                if (vertex.y < WorldGeneration.waterLevel) water = chunk.transform.position + vertex;
            }
        }
        host.player.transform.position = water;
        host.Run("frames 1");
        Assert.True(player.wetTimer > 0);

        host.player.transform.position = host.scene.world.defaultSpawnPoint;
        player.wetTimer = 100;
        host.Run("frames 10");
        // Away from water and fire, wetTimer falls by one per frame: 100 becomes 90 after 10
        // frames.
        Assert.Equal(90, player.wetTimer);
        host.Do("key i", "mouse 640 360", "click 0", "frames 10");
        // The expected value is one unit for each of the three input steps taken before the fire,
        // plus five per frame for the ten frames beside it: 90 - 3 - 50 = 37.
        Assert.Equal(90 - 3 - 50, player.wetTimer);
    }

    [Fact]
    public void ColdDamagesMoreWhenWetAndLessNearAFireElseHeals()
    {
        GameHost host = new GameHost(42);
        Player player = host.Player();
        // The helper resets temperature, wetness and health to 50, runs one frame, and returns the
        // health lost. A negative result means the player healed.
        float Damage(float temperature, float wetTimer)
        {
            player.temperature = temperature;
            player.wetTimer = wetTimer;
            player.health = 50;
            host.Run("frames 1");
            return 50 - player.health;
        }
        // At temperature 5 a dry player loses 0.05, and a wet player loses twice that. At 60 the
        // player heals 0.05, and beside a fire the cold damage is halved to 0.025.
        Assert.Equal(0.05f, Damage(5, 0), 4);
        Assert.Equal(0.1f, Damage(5, 1000), 4);
        Assert.Equal(-0.05f, Damage(60, 0), 4);
        host.Do("key i", "mouse 640 360", "click 0");
        Assert.Equal(0.025f, Damage(5, 0), 4);
    }

    // J7: a ghost follows the mouse on the ground, scroll turns it, a left click places it, the key again cancels
    [Fact]
    public void AGhostFollowsTheMouseAndIsPlacedOnClick()
    {
        // Key i creates the ghost as a clone of the campfire prefab, placed at the ground point
        // under the screen position (640, 360).
        GameHost host = new GameHost(42).Do("key i", "mouse 640 360");
        ObjectPlacementManager placement = host.scene.game.objectPlacementManager;
        GameObject ghost = GameObject.Find("campfire(Clone)");
        Assert.True(placement.IsPlacingObject());
        Assert.InRange(Distance2D(ghost.transform.position, host.player.transform.position), 0, 1);
        Vector3 forward = ghost.transform.forward;
        // One scroll step turns the ghost by about 15 degrees, which the angle check further down
        // tests.
        host.Do("scroll -1");
        // The position is captured before the click, because placement ends on click.
        Vector3 position = ghost.transform.position;
        host.Do("click 0");

        Assert.False(placement.IsPlacingObject());
        // The placed object is named campfire, with no Clone suffix. It is tagged Fire, lies
        // within 0.1 of the ghost position, and is parented to chunk (0,0).
        GameObject campfire = Assert.Single(host.scene.world.RequestNearbyObjects(position, 1, "Fire"));
        Assert.Equal("campfire", campfire.name);
        Assert.InRange(Vector3.Distance(position, campfire.transform.position), 0, 0.1f);
        Assert.InRange(Vector3.Angle(forward, campfire.transform.forward), 14, 16);
        Assert.Equal(host.scene.world.GetChunkFromCoord(new ChunkCoord(0, 0)).transform, campfire.transform.parent);

        // Pressing key o starts a placement, and pressing key o again cancels it.
        host.Do("key o");
        Assert.True(placement.IsPlacingObject());
        host.Do("key o");
        Assert.False(placement.IsPlacingObject());
        // A right click cancels the placement started by key u.
        host.Do("key u", "click 1");
        Assert.False(placement.IsPlacingObject());
    }

    [Fact]
    public void APlacementIsValidOnlyWithinReachOnTheGroundAndNotTooSteep()
    {
        GameHost host = new GameHost(42);
        int Fires() => host.scene.world.RequestNearbyObjects(host.player.transform.position, 30, "Fire").Count;
        GameObject slope = new GameObject("Slope") { layer = 3 };
        slope.AddComponent<BoxCollider>().size = new Vector3(4, 0.1f, 4);
        slope.transform.position = host.player.transform.position + new Vector3(0, 1.6f, -2);
        slope.transform.rotation = Quaternion.Euler(-60, 0, 0);
        host.Do("key i", "mouse 640 360", "click 0");
        Assert.Equal(0, Fires());
        slope.transform.rotation = Quaternion.Euler(-30, 0, 0);
        host.Do("frames 1", "click 0");
        Assert.Equal(1, Fires());

        // A second try at the same screen point still leaves only one fire.
        host.Do("key i", "frames 1", "click 0");
        Assert.Equal(1, Fires());
        Object.Destroy(slope);
        // With the slope gone and the mouse lower on the screen, the click places nothing and
        // placement stays active.
        host.Do("mouse 640 600", "click 0");
        Assert.Equal(1, Fires());
        Assert.True(host.scene.game.objectPlacementManager.IsPlacingObject());
    }

    // J8: an interactable under the mouse within reach is highlighted, and its actions are called on click
    [Fact]
    public void PointingHighlightsAnInteractableAndClicksCallItsActions()
    {
        // Key u and a click place a small chest under the mouse. Two extra frames let the pointer
        // update the highlight.
        GameHost host = new GameHost(42).Do("key u", "mouse 640 360", "click 0", "frames 2");
        Material material = GameObject.Find("smallChest").GetComponent<Renderer>().material;
        // The highlight is shown through the material's _EMISSION keyword, which is cleared again
        // once the mouse points elsewhere.
        Assert.True(material.IsKeywordEnabled("_EMISSION"));
        // A right click runs the chest's action, which opens the inventory window with the chest's
        // container.
        host.Do("click 1");
        Assert.True(host.scene.inventoryUIManager.inventoryWindow.activeSelf);
        Assert.Equal("Small Chest", host.scene.inventoryUIManager.containerUI.inventory.title);
        host.Do("mouse 100 100");
        Assert.False(material.IsKeywordEnabled("_EMISSION"));
    }

    // J15: chunk queries, and DeleteChunks keeps only chunk (0,0)
    [Fact]
    public void ChunkQueriesFindChunksAndDeleteChunksKeepsTheFirst()
    {
        GameHost host = new GameHost(42);
        World world = host.scene.world;
        // World position (-0.5, -0.5) floors into chunk (-1,-1).
        Assert.Equal("Chunk -1 -1", world.GetChunkFromCoord(new Vector3(-0.5f, 0, -0.5f)).name);
        Assert.Equal("Chunk 1 0", world.GetChunkFromCoord(new ChunkCoord(1, 0)).name);
        // Chunk (5,0) lies outside the generated -4..4 range, so the lookup returns null.
        Assert.Null(world.GetChunkFromCoord(new ChunkCoord(5, 0)));
        // The adjacent query counts only the 4 edge neighbours, while the neighbour query also
        // counts diagonals. At the corner (4,4), only 2 and 3 of these exist.
        Assert.Equal(4, world.GetAdjacentChunks(new ChunkCoord(0, 0)).Count);
        Assert.Equal(8, world.GetNeighborChunks(new ChunkCoord(0, 0)).Count);
        Assert.Equal(2, world.GetAdjacentChunks(new ChunkCoord(4, 4)).Count);
        Assert.Equal(3, world.GetNeighborChunks(new ChunkCoord(4, 4)).Count);
        GameObject far = world.GetChunkFromCoord(new ChunkCoord(3, 3));
        world.DeleteChunks();
        Assert.Equal(new[] { "0,0" }, world.chunks.Keys);
        // This check uses Unity's equality, which makes a destroyed object compare equal to null.
        Assert.True(far == null);
        // After DeleteChunks, walking into (1,0) must rebuild that chunk and parent the player to
        // it.
        host.Do("move 1 0 100");
        Assert.Equal(world.GetChunkFromCoord(new ChunkCoord(1, 0)).transform, host.player.transform.parent);
    }

    [Fact]
    public void NearbyObjectsAreFilteredByDistanceAndTagAcrossNeighbourChunks()
    {
        // Two campfires are placed: one at the spawn point, and one after walking 10 steps along
        // +z.
        GameHost host = new GameHost(42).Do("key i", "mouse 640 360", "click 0", "move 0 1 10", "key o", "mouse 640 360", "click 0");
        World world = host.scene.world;
        GameObject campfire = GameObject.Find("campfire");
        Vector3 pos = campfire.transform.position;
        // A radius of 1 finds only the first campfire, while a radius of 3 also reaches the
        // second.
        Assert.Equal(new[] { campfire }, world.RequestNearbyObjects(pos, 1, "Fire"));
        Assert.Equal(2, world.RequestNearbyObjects(pos, 3, "Fire").Count);
        // Without a tag filter the player is returned, and the Fire tag filters it out.
        Assert.Contains(host.player, world.RequestNearbyObjects(pos, 3));
        Assert.DoesNotContain(host.player, world.RequestNearbyObjects(pos, 3, "Fire"));
        // A query from x -0.5 starts in a chunk with a negative x coordinate, yet still finds both
        // fires by searching neighbouring chunks.
        Assert.Equal(2, world.RequestNearbyObjects(new Vector3(-0.5f, pos.y, pos.z), 20, "Fire").Count);
        // A point far outside the generated chunks finds no objects.
        Assert.Empty(world.RequestNearbyObjects(new Vector3(1000, 0, 1000), 5));
    }

    private static Vector3[] Vertices(World world, int x, int z) => world.GetChunkFromCoord(new ChunkCoord(x, z)).GetComponent<MeshFilter>().mesh.vertices;

    private static Vector3[] Normals(World world, int x, int z) => world.GetChunkFromCoord(new ChunkCoord(x, z)).GetComponent<MeshFilter>().mesh.normals;

    /// <summary>
    /// Measures distance on the horizontal x, z plane only.
    /// </summary>
    private static float Distance2D(Vector3 a, Vector3 b) => Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));
}
