/*
 * Keeps the shared map of terrain chunks and decides which chunks exist and are visible around the
 * local player. On the server, Start picks or takes the seed, seeds WorldGeneration, requests the
 * first square of chunks and sets the spawn point. A client instead seeds WorldGeneration with the
 * synced seed and asks the server to send the chunks that already exist. New chunks are requested
 * through CmdCreateNewChunk and enter the chunks dictionary only when CreateChunkCallback receives
 * them. Update runs CheckViewDistance whenever the player crosses into another chunk, but only
 * once isSynced is set, either by the server itself or by TargetNotifyClientSync.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class World : NetworkBehaviour {
    // **** Holds information about the terrain and objects of the world ****

    public Material material;
    public Game game;
    public Light sunLight;

    /// <summary>
    /// Radius in chunks around the player's chunk; the visible area is a square 2n+1 chunks wide,
    /// so the default 4 gives 9 by 9 = 81 chunks.
    /// </summary>
    public int viewDistanceInChunks = 4;
    
    /// <summary>
    /// -1 means no seed has been chosen yet; the server replaces it in Start, and as a SyncVar the
    /// value reaches clients.
    /// </summary>
    [SyncVar] public int seed = -1;

    // Chunk dictionary to hold all of the world chunks based on chunk coords
    public Dictionary<string, GameObject> chunks = new Dictionary<string, GameObject>();

    // List to hold chunks that have been created/should be visable
    public List<ChunkCoord> activeChunks = new List<ChunkCoord>();

    [SyncVar] public Vector3 defaultSpawnPoint;

    public GameObject chunkPrefab;

    /// <summary>
    /// Recomputed every frame and compared with playerLastChunkCoord to detect when the player
    /// crosses a chunk border.
    /// </summary>
    private ChunkCoord playerChunkCoord;
    private ChunkCoord playerLastChunkCoord;

    /// <summary>
    /// Gate for all chunk updates: it stays false until the server finishes Start or, on a client,
    /// until TargetNotifyClientSync arrives after the chunk sync.
    /// </summary>
    private bool isSynced = false;
    public bool isReady = false;

    [SyncVar] public float temperature = -20f;
    public bool passTime = true;

    [SyncVar] public int temperatureOffset;
    [SyncVar] public int weatherOffset;

    void Start() {
        game = GameObject.Find("Game").GetComponent<Game>();
        game.SetWorld(gameObject);

        sunLight = GameObject.Find("SunLight").GetComponent<Light>();

        name = "World";

        // Server-side world creation
        if (isServer){
            Debug.Log("(Server) Initializing world");

            seed = game.seed; // Get seed from the game settings
            // -1 from the game settings means pick a random seed; any other value rebuilds the
            // same world every time.
            if (seed == -1) {
                // Create a new random seed
                Random.InitState((int)System.DateTime.Now.Ticks);
                // Random.Range with int arguments excludes the maximum, so the seed lies in
                // 0..int.MaxValue-1 and can never be -1 again.
                seed = Random.Range(0, int.MaxValue);
            }
            Debug.Log("(Server) Creating world with seed: " + seed);
            // Must run before CreateFirstChunks, because the generator returns height 0 and has no
            // offsets until it is initialized.
            WorldGeneration.InitializeWorldGeneration(seed, game.objectPrefabs);

            CreateFirstChunks();

            Debug.Log("(Server) Finished creating first chunks");
            // Runs after the first chunks are requested because it reads the origin chunk's
            // terrain height.
            SetSpawn();

            temperatureOffset = Random.Range(0, 10000000);
            weatherOffset = Random.Range(0, 10000000);

            isSynced = true;
            Debug.Log("Player is now synced");
        }
        // Initialize client perlin noise (otherwise, syncing doesn't work due to differences in perlin noise)
        else {
            WorldGeneration.InitializeWorldGeneration(seed, game.objectPrefabs);

            CmdRequestSyncChunks(GetComponent<NetworkIdentity>().connectionToClient);
        }

        isReady = true; // Now that the world is ready, the player can be spawned in using the 'isReady' boolean
    }

    // Update is called once per frame
    void Update() {
        if (game.player == null) {
            Debug.Log("Player is null!");
        }
        if (!isSynced) {
            Debug.Log("Player is not synced!");
        }

        // Only update the chunks if the player is synced with the server
        if (!isSynced) return;

        // Update the terrain and objects around the player
        if (game.player) {
            playerChunkCoord = GetChunkCoordFromVector3(game.player.transform.position);

            // If the player has changed a chunk coordinate, call checkViewDistance (so that the player can see the correct chunks
            if (!playerChunkCoord.Equals(playerLastChunkCoord)) {
                // Runs only on a chunk change rather than every frame, because it walks the whole
                // view square.
                CheckViewDistance();
                game.player.GetComponent<Player>().SetChunk(GetChunkFromCoord(playerChunkCoord)); // The player is held by the chunk it stands in
            }

            playerLastChunkCoord = GetChunkCoordFromVector3(game.player.transform.position);
        }
    }

    void LateUpdate() {
        
    }

    // Called each ingame 'tick'
    public void TickUpdate() {

    }

    // Show only terrain and objects within the users ViewDistance. At the start of a level, all of the terrain is generated.
    // Then, this function deletes most of the chunks that are too far away to be seen.
    void CheckViewDistance() {
        if (!isSynced)
            return;

        ChunkCoord coord = GetChunkCoordFromVector3(game.player.transform.position);
        // A copy of the chunks that were active before this pass; every coord still in view is
        // struck out of it, and whatever remains afterwards has left the view and gets disabled.
        List<ChunkCoord> previouslyActiveChunks = new List<ChunkCoord>(activeChunks);

        // Loop through all chunks currently within view distance of the player.
        for (int z = coord.z - viewDistanceInChunks; z <= coord.z + viewDistanceInChunks; z++) {
            for (int x = coord.x - viewDistanceInChunks; x <= coord.x + viewDistanceInChunks; x++) {
                ChunkCoord thisChunkCoord = new ChunkCoord(x, z);

                // If the chunk is not yet created, create it.
                if (!chunks.ContainsKey(thisChunkCoord.Key)) {
                    chunks.Add(thisChunkCoord.Key, null); // Add the key without adding a chunk
                    // The null entry stops later passes from requesting the same chunk again while
                    // the server is still creating it; CreateChunkCallback later replaces it with
                    // the real object.
                    CmdCreateNewChunk(thisChunkCoord);
                }
                else {
                    // Check if the chunk is disabled - if so, enable it.
                    if (chunks[thisChunkCoord.Key] != null && !chunks[thisChunkCoord.Key].activeSelf) {
                        // Chunks out of range are only deactivated, never destroyed, so
                        // re-entering the range reactivates the same object with its content.
                        chunks[thisChunkCoord.Key].SetActive(true);
                        activeChunks.Add(thisChunkCoord);
                    }
                }

                // Remove the current chunk from previously active chunks list so that it cannot be deleted later.
                for (int i = 0; i < previouslyActiveChunks.Count; i++) {
                    // The i-- after RemoveAt keeps the index on the element that slid into the
                    // removed slot, so every duplicate entry of this coord is removed.
                    if (previouslyActiveChunks[i].Equals(thisChunkCoord))
                        previouslyActiveChunks.RemoveAt(i--);
                }
            }
        }

        // Disable remaining previouslyActiveChunks so that they do not generate/affect the game.
        foreach(ChunkCoord thisChunkCoord in previouslyActiveChunks) {
            // Null entries have no object to hide, so they are skipped.
            if (chunks[thisChunkCoord.Key] != null) {
                chunks[thisChunkCoord.Key].SetActive(false);
                activeChunks.Remove(thisChunkCoord);
            }
        }
    }

    /// <summary>
    /// Mirror's [Server] attribute makes this method log a warning and return when it is called on
    /// a client. The method requests every chunk in the (2n+1) square centred on the origin, the
    /// origin first.
    /// </summary>
    [Server]
    void CreateFirstChunks() {
        Debug.Log("Generating first chunks");

        // Create the first chunk specifically
        CmdCreateNewChunk(new ChunkCoord(0, 0));

        // Create the rest of the chunks
        for (int z = -viewDistanceInChunks; z <= viewDistanceInChunks; z++ ) {
            for (int x = -viewDistanceInChunks; x <= viewDistanceInChunks; x++) {
                // Don't recreate the first chunk
                if (!(x == 0 && z == 0)) {
                    ChunkCoord thisChunkCoord = new ChunkCoord(x, z);
                    CmdCreateNewChunk(thisChunkCoord);
                }
            }
        }
    }

    /// <summary>
    /// ignoreAuthority lets any client invoke this command on the world object, not only its owner;
    /// the chunk itself is then built on the server.
    /// </summary>
    [Command(ignoreAuthority = true)] // Run this on the server so that all clients are synced
    void CmdCreateNewChunk(ChunkCoord coord) {
        // Only create a chunk if it has not been created before
        if (chunks.ContainsKey(coord.Key) && chunks[coord.Key] != null) {
            Debug.Log("Chunk has already been created with key: " + coord.Key);
            return;
        }

        // A null entry left by CheckViewDistance does not count as created, so a chunk requested
        // that way passes the check above.
        Debug.Log("Creating new chunk at: (" + coord.Key + ")");
        GameObject newChunk = Instantiate(chunkPrefab);
        NetworkServer.Spawn(newChunk); // Spawn the object connected to the server so that all clients have the object

        Chunk chunkScript = newChunk.GetComponent<Chunk>();
        chunkScript.coord = coord;
        chunkScript.world = this;
        chunkScript.CreateChunk();
    }

    // Called when a chunk callback event is fired from the Chunk script
    public void CreateChunkCallback(GameObject chunkObject) {
        Chunk chunkScript = chunkObject.GetComponent<Chunk>();
        string chunkKey = chunkScript.coord.Key;

        Debug.Log("(Chunk callback) Syncing chunk at: (" + chunkKey + ") with client.");

        // The chunk is listed and enabled unconditionally; the CheckViewDistance call at the end
        // disables it again if the player is already out of range.
        activeChunks.Add(chunkScript.coord);
        chunkObject.SetActive(true);

        // Three cases: no key yet (requested by CreateFirstChunks or a client), a null entry left
        // by CheckViewDistance, or an existing object, which is kept while the new one stays
        // unrecorded.
        if (!chunks.ContainsKey(chunkKey)) {
            chunks.Add(chunkKey, chunkObject);
        }
        else if (chunks[chunkKey] == null) {
            chunks[chunkKey] = chunkObject;
        }
        else {
            Debug.LogError("Chunk already created (" + chunkKey + "). There may be duplicate objects and this may impact performance.");
        }

        CheckViewDistance(); // Show the chunk if it is in view distance now
    }

    [Command(ignoreAuthority = true)]
    void CmdRequestSyncChunks(NetworkConnectionToClient connection) {
        int count = 0;

        // Loop through existing chunks
        foreach (string key in chunks.Keys) {
            GameObject newChunk = chunks[key];
            if (newChunk == null)
                continue; // Not created yet: its creation syncs it with every client

            NetworkServer.Spawn(newChunk, (NetworkConnection)null); // Sync data with all clients first
            // Called only after the spawn above, once the chunk object is on the network.
            newChunk.GetComponent<Chunk>().SyncChunkWithClient(connection);

            count++;
        }

        Debug.Log("(World) Synced " + count + " chunks with client");

        // Mark as synced so that the chunks can now be updated based on the player position
        TargetNotifyClientSync(connection);
    }

    [TargetRpc]
    void TargetNotifyClientSync(NetworkConnection connection) {
        // Runs only on the client that requested the sync; from then on Update calls
        // CheckViewDistance there.
        isSynced = true;
    }

    // Get the chunk coordinates given a vector3 position
    ChunkCoord GetChunkCoordFromVector3(Vector3 pos) {
        // FloorToInt rounds negative positions down, so with chunkWidth 32, x = -1 maps to chunk
        // -1 and x = 33 to chunk 1, instead of both mapping to 0.
        int x = Mathf.FloorToInt(pos.x/WorldData.chunkWidth);
        int z = Mathf.FloorToInt(pos.z/WorldData.chunkWidth);
        return new ChunkCoord(x, z);
    }

    /// <summary>
    /// This overload takes a world position; it returns null both for a missing key and for a null
    /// entry whose chunk is still being created.
    /// </summary>
    public GameObject GetChunkFromCoord(Vector3 pos) {
        ChunkCoord coord = GetChunkCoordFromVector3(pos);
        string key = coord.Key;
        return (chunks.ContainsKey(key)) ? chunks[key] : null;
    }

    public GameObject GetChunkFromCoord(ChunkCoord coord) {
        string key = coord.Key;
        return (chunks.ContainsKey(key)) ? chunks[key] : null;
    }

    [Server]
    void SetSpawn() {
        Debug.Log("(Server) Setting spawn point");

        // Only the origin chunk is read. With chunkWidth 32 the spawn is at x = z = 16 (integer
        // halving), 0.2 above the terrain height there. If the key is missing, the previous
        // defaultSpawnPoint stays.
        if (chunks.ContainsKey(new ChunkCoord(0, 0).Key)) {
            defaultSpawnPoint = new Vector3(WorldData.chunkWidth / 2, chunks[new ChunkCoord(0, 0).Key].GetComponent<Chunk>().GetHeightValue(WorldData.chunkWidth / 2, WorldData.chunkWidth / 2) + 0.2f, WorldData.chunkWidth / 2);
        }

        Debug.Log("(Server) Set default spawn point to: " + defaultSpawnPoint);

        if(game.player != null) {
            game.player.GetComponent<Player>().spawnPoint = defaultSpawnPoint;
        }
    }

    /// <summary>
    /// Also resets playerChunkCoord to the origin, which matches the spawn point because
    /// defaultSpawnPoint lies inside chunk 0,0.
    /// </summary>
    void SpawnPlayer() {
        if(game.player == null) {
            Debug.Log("Error: Tried to spawn a null player");
            return;
        }

        Debug.Log("Spawning player at " + defaultSpawnPoint);
        game.player.transform.position = defaultSpawnPoint;
        playerChunkCoord = new ChunkCoord(0, 0);
    }

    // Get a list of the chunks that are 1 step away from a coordinate
    public List<GameObject> GetAdjacentChunks(ChunkCoord coord) {
        List<GameObject> adjacentChunks = new List<GameObject>();
        // Only the four edge-sharing neighbours; diagonals are left out, unlike GetNeighborChunks.
        // Missing or null chunks are dropped, so the list holds 0 to 4 entries.
        ChunkCoord[] directions = {
            new ChunkCoord(coord.x - 1, coord.z),
            new ChunkCoord(coord.x + 1, coord.z),
            new ChunkCoord(coord.x, coord.z - 1),
            new ChunkCoord(coord.x, coord.z + 1)
        };

        // Loop through each possible direction
        foreach(ChunkCoord dir in directions) {
            string key = dir.Key;
            if (chunks.ContainsKey(key) && chunks[key] != null) {
                adjacentChunks.Add(chunks[key]);
            }
        }

        return adjacentChunks;
    }

    // Get a list of the chunks that are 1 chunk away from a coordinate
    public List<GameObject> GetNeighborChunks(ChunkCoord coord) {
        List<GameObject> neighbors = new List<GameObject>();
        List<string> keys = new List<string>();
        // Walks the 3 by 3 block around coord, skipping the centre, which gives up to 8 keys.
        for (int x = coord.x - 1; x <= coord.x + 1; x++) {
            for (int z = coord.z - 1; z <= coord.z + 1; z++) {
                if (!(x == coord.x && z == coord.z)) {
                    keys.Add(new ChunkCoord(x, z).Key);
                }
            }
        }

        foreach(string key in keys) {
            if (chunks.ContainsKey(key) && chunks[key] != null) {
                neighbors.Add(chunks[key]);
            }
        }

        return neighbors;
    }

    public List<GameObject> RequestNearbyObjects(Vector3 pos, float maxDistance = -1, /* Return all objects that are maxDistance away */
            string tag = "none" /* allow only objects with tag */) {
        ChunkCoord chunkPos = GetChunkCoordFromVector3(pos);
        List<GameObject> nearby = new List<GameObject>();

        // Returns an empty list when no chunk exists yet.
        if (chunks == null || chunks.Count <= 0)
            return nearby;
        
        // First, get the surrounding chunks within range
        List<GameObject> surroundingChunks = GetNeighborChunks(chunkPos);
        // The centre chunk is added to the 8 neighbours, so the search covers a 3 by 3 block of
        // chunks; objects beyond it are never returned, even with maxDistance -1.
        surroundingChunks.Add(GetChunkFromCoord(chunkPos));

        // Sort through all chunks and check it they are within range requirements
        foreach (GameObject chunk in surroundingChunks) {
            if (chunk == null)
                continue; // The chunk at pos is not created yet

            Chunk chunkScript = chunk.GetComponent<Chunk>();
            // Distance here is the full 3D distance, unlike the flat x/z distance WorldGeneration
            // uses for spawn relations; -1 turns the limit off and "none" accepts any tag.
            foreach (GameObject obj in chunkScript.GetObjects(tag)) {
                // Check if object is too far away
                if(maxDistance == -1 || (Vector3.Distance(pos, obj.transform.position) <= maxDistance)) {
                    // Check if object has correct tag
                    if (tag == "none" || obj.tag == tag) {
                        nearby.Add(obj);
                    }
                }
            }
        }

        return nearby;
    }

    public void DeleteChunks() {
        // Keys are collected first and removed afterwards because a Dictionary cannot be changed
        // while it is being enumerated.
        List<string> toDelete = new List<string>();
        foreach (string key in chunks.Keys) {
            // Every chunk except the origin chunk, keyed "0,0", is unspawned on all clients and
            // destroyed.
            if (key != "0,0") {
                GameObject chunk = chunks[key];
                NetworkServer.UnSpawn(chunk);
                Destroy(chunk);
                toDelete.Add(key);
            }
        }

        foreach (string key in toDelete) {
            if (chunks.ContainsKey(key))
                chunks.Remove(key);
            // Removes every activeChunks entry with this key, duplicates included.
            activeChunks.RemoveAll(coord => coord.Key == key);
        }
    }
}
