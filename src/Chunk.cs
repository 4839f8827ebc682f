using System.Collections.Generic;
using UnityEngine;
using Mirror;

/* 
    CHUNK
    This class is used by the World.cs to assemble terrain chunks. 
*/
public class Chunk : NetworkBehaviour
{
    public MeshRenderer meshRenderer; // "Ground_Texture"
    public MeshFilter meshFilter; // "Ground"
    public MeshCollider meshCollider; // "Ground"

    public MeshFilter heightMapMeshFilter; // "HeightMap"

    public ChunkCoord coord; // coordinates of the chunk, so we can get it easily
    public World world; // the parent of the chunk is the world in the Unity scene, and this variable saves a reference to the World class

    public GameObject waterPlane;

    public GameObject splatMapBackground;

    public GameObject splatMapBackgroundRender;
    public GameObject splatCam;
    private RenderTexture splatMapRenderTexture;

    [SyncVar] public string chunkName;

    // Chunk vertices is list of vectors containing points in the mesh
    private List<Vector3> vertices = new List<Vector3>();
    // Chunk traingles are like page numbers in a game book, these define the points that make up faces on the mesh
    private List<int> triangles = new List<int>();
    // Chunk UVs are used to texture the mesh
    private List<Vector2> uvs = new List<Vector2>();

    // chunk objects are the trees, haystacks and other objects that are added to the scene on the Y axis
    private List<GameObject> objects = new List<GameObject>();
    private Dictionary<string, List<GameObject>> tagObjects = new Dictionary<string, List<GameObject>>();
    // ### INITIAL SETUP

    private void Awake()
    {
        // This is a placeholder until CreateChunk sets the real coordinate name.
        gameObject.name = "(Chunk) Waiting to sync"; // Chunk is generated without a name, to prevent duplicate names
        chunkName = gameObject.name; // Also sets the SyncVar name, to be synced to the clients

        meshRenderer = GetComponent<MeshRenderer>();
        meshFilter = GetComponent<MeshFilter>();
        meshCollider = GetComponent<MeshCollider>();

        // The texture is one texel larger than snowResolution on each side, to match the extra
        // vertex row of the grid.
        splatMapRenderTexture = new RenderTexture(WorldData.snowResolution + 1, WorldData.snowResolution + 1, 0, RenderTextureFormat.ARGB32);

        splatCam.GetComponent<Camera>().targetTexture = splatMapRenderTexture;
        splatMapBackgroundRender.GetComponent<UnityEngine.UI.RawImage>().texture = splatMapRenderTexture;
    }

    private void Start()
    {
        waterPlane.transform.SetParent(transform);
        waterPlane.transform.localScale = new Vector3(0.2f * WorldData.chunkWidth, 1f, 0.2f * WorldData.chunkWidth);
        waterPlane.transform.localPosition = new Vector3(WorldData.chunkWidth / 2, WorldGeneration.waterLevel, WorldData.chunkWidth / 2);

        splatMapBackground.transform.SetParent(transform);
        splatMapBackground.transform.localPosition = new Vector3(WorldData.chunkWidth / 2, splatMapBackground.transform.localPosition.y, WorldData.chunkWidth / 2);

        splatMapBackgroundRender.transform.SetParent(transform);
        splatMapBackgroundRender.transform.localPosition = new Vector3(WorldData.chunkWidth / 2, splatMapBackgroundRender.transform.localPosition.y, WorldData.chunkWidth / 2);
        splatCam.transform.SetParent(transform);
        splatCam.transform.localPosition = new Vector3(WorldData.chunkWidth / 2, splatCam.transform.localPosition.y, WorldData.chunkWidth / 2);
        // Orthographic size is half the view height, so half the chunk width makes the camera
        // cover exactly one chunk.
        splatCam.GetComponent<Camera>().orthographicSize = WorldData.chunkWidth / 2;
    }

    private void OnEnable()
    {

    }

    private void Update()
    {

    }

    // Creates a new chunk.
    public void CreateChunk()
    {
        // public so World can call this
        if (world == null)
        {
            Debug.Log("(Chunk) Error: World is null!");
            return; // break execution if world is null, because chunk would send broken data. Will not print screen.
        }

        transform.SetParent(world.transform); // parent chunk to World for easy hierarchy organisation
        // The chunk sits at coord times width inside World. For example, coord (2, -1) with width
        // 16 gives local position (32, 0, -16).
        transform.localPosition = new Vector3(coord.x * WorldData.chunkWidth, 0f, coord.z * WorldData.chunkWidth);

        gameObject.name = "Chunk " + coord.x + " " + coord.z;
        chunkName = gameObject.name; // Also sets the SyncVar name, to be synced to the clients!

        // Clients run this too, through the sync RPCs, so every peer builds its own mesh from the
        // same generator.
        GenerateMesh();

        // only server will have is server equal to true, so this can only be performed by the server without the need for any double call prevention
        if (isServer)
        {
            SpawnObjects();
            SyncChunkWithClients();
            // The callback runs only after objects are spawned and clients have been told, so
            // World sees a finished chunk.
            world.CreateChunkCallback(gameObject);
        }
    }

    // Generate the mesh (and collider later on)
    public void GenerateMesh()
    {
        // Create data to produce mesh with
        CreateMeshData();

        CreateMesh();

        CreateSnowLayer();

        DrawBaseSplatMap();
    }

    private void CreateSnowLayer()
    {
        meshRenderer.material.EnableKeyword("_HeightMap");
        meshRenderer.material.EnableKeyword("_HeightStrength");
        meshRenderer.material.EnableKeyword("_HeightBase");

        meshRenderer.material.SetTexture("_HeightMap", splatMapRenderTexture);
        meshRenderer.material.SetFloat("_HeightStrength", 0.25f);
        // This value must stay above zero or the textures appear dark.
        meshRenderer.material.SetFloat("_HeightBase", 0.01f); // Must always be more than 0.0 or textures appear dark

        // The UVs run from 0 to chunkWidth in vertex units. This scale maps them onto the snow
        // texture, and the res / (res + 1) factor accounts for the extra texel row.
        float tscale = (float)WorldData.snowResolution / (WorldData.snowResolution + 1) / WorldData.chunkWidth;
        // This is a half-texel offset. For example, snowResolution 127 gives 1 / 256, so sampling
        // lands on texel centres.
        float toffset = 1.0f / (2.0f * (WorldData.snowResolution + 1));
        meshRenderer.material.mainTextureScale = new Vector2(tscale, tscale);
        meshRenderer.material.mainTextureOffset = new Vector2(toffset, toffset);
    }

    private void DrawBaseSplatMap()
    {
        // The height-map filter gets the ground mesh, so its shape follows the same terrain.
        heightMapMeshFilter.mesh = meshFilter.mesh;
    }

    // the method below this are only executed on the server

    [ServerCallback]
    private void SpawnObjects()
    {
        List<GameObject> nearbyObjects = GetNearbyObjects();

        List<Vector3> spawnPoints = new List<Vector3>();

        for (int j = 0; j < WorldData.chunkWidth; j ++)
        {
            for (int i = 0; i < WorldData.chunkWidth; i++)
            {
                // Only 0..chunkWidth-1 is used, so the far edge row is left to the neighbouring
                // chunk and objects are not placed twice on a shared border.
                spawnPoints.Add(new Vector3(i, GetHeightValue(i, j), j) + position);
            }
        }

        List<GameObject> objects = WorldGeneration.TrySpawnObjects(spawnPoints, nearbyObjects, meshCollider);

        // Spawn objects via network and parent them to the chunk
        foreach (GameObject obj in objects)
        {
            ChunkObject chunkObjectScript = obj.GetComponent<ChunkObject>();
            NetworkServer.Spawn(obj);
            // Parenting happens after spawning. Parenting is not carried over the network, so
            // SyncChunkObject handles clients instead.
            obj.transform.SetParent(this.transform); // sync via serverRPC not working for parenting for some reason
            chunkObjectScript.SyncChunkObject();

            AddObjectToChunk(obj);
        }
    }

    // adds objects to list
    public void AddObjectToChunk(GameObject obj)
    {
        obj.transform.SetParent(this.transform);
        obj.GetComponent<ChunkObject>().SyncChunkObject();
        objects.Add(obj);
        AddObjectToTagList(obj);
    }

    public void RemoveObjectFromChunk(GameObject obj)
    {
        objects.Remove(obj);
        RemoveObjectFromTagList(obj);
    }

    private void AddObjectToTagList(GameObject obj)
    {
        // Untagged objects are kept only in the plain list. The tag is read at the time the object
        // is added, so changing it afterwards makes removal look in the wrong list.
        if (obj.tag == "Untagged") { return; }
        if (!tagObjects.ContainsKey(obj.tag)) { tagObjects[obj.tag] = new List<GameObject>(); }
        tagObjects[obj.tag].Add(obj);
    }
    private void RemoveObjectFromTagList(GameObject obj)
    {
        if (obj.tag == "Untagged") { return; }
        if (!tagObjects.ContainsKey(obj.tag)) { return; }
        if (!tagObjects[obj.tag].Contains(obj)) { return; }
        tagObjects[obj.tag].Remove(obj);
    }

    private List<GameObject> GetNearbyObjects() // used when spawning objects to check if other objects are close
    {
        List<GameObject> nearbyObjects = new List<GameObject>();

        List<GameObject> neighbors = world.GetNeighborChunks(coord);
        // The chunk itself is included so objects already placed in it also count as nearby.
        neighbors.Add(gameObject);

        foreach (GameObject chunk in neighbors)
        {
            // Missing neighbours come back as null entries and are skipped.
            if (chunk != null)
            {
                foreach (GameObject obj in chunk.GetComponent<Chunk>().objects)
                {
                    nearbyObjects.Add(obj);
                }
            }
        }

        return nearbyObjects;
    }

    // Create vertices and triangles that are used to generate a mesh
    private void CreateMeshData()
    {
        // Variables used in loops
        int index = 0;
        // The bounds use <= because a chunk of width w needs w + 1 vertices per row to cover w
        // squares.
        for (int j = 0; j <= WorldData.chunkWidth; j++)
        {
            for (int i = 0; i <= WorldData.chunkWidth; i++)
            {
                // Assembles a vertex (point in chunk) and uses the world generation to give them the y (height) value
                float vertHeightValue = WorldGeneration.GenerateHeight(new Vector3(i, 0, j) + position);

                // Sets up the verticies (points) of the chunk
                vertices.Add(new Vector3(i, vertHeightValue, j));
                index += 1;
            }
        }

        // Variables used in loops
        int vert = 0;
        int tris = 0;
        // Assembles triangles, here we assemble faces between points (vertices)
        for (int j = 0; j < WorldData.chunkWidth; j++)
        {
            for (int i = 0; i < WorldData.chunkWidth; i++)
            {
                // These are two triangles per grid square. vert + chunkWidth + 1 is the vertex one
                // row further along z. The order of the three indexes decides which side faces
                // outward, so reordering them flips the faces.
                triangles.Add(vert);
                triangles.Add(vert + WorldData.chunkWidth + 1);
                triangles.Add(vert + 1);
                triangles.Add(vert + 1);
                triangles.Add(vert + WorldData.chunkWidth + 1);
                triangles.Add(vert + WorldData.chunkWidth + 2);
                vert++;
                tris += 6;
            }
            // This skips the last vertex of each row, which starts no square of its own.
            vert++;
        }
    }

    private void CreateMesh()
    {
        // The UVs must exist before the mesh is built, because Unity needs one UV per vertex.
        TextureChunk(); // Early call to texture entire chunk and flatten UVs, so we select only a part of texture

        // Create mesh
        Mesh mesh = new Mesh();

        // Setup values in Mesh
        mesh.vertices = vertices.ToArray();
        mesh.triangles = triangles.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.RecalculateNormals();

        meshFilter.mesh = mesh;
        BlendNormals();
        // The collider is assigned after blending. Blending only changes normals, so the collision
        // shape matches the vertices either way.
        meshCollider.sharedMesh = meshFilter.mesh;
    }

    private void BlendNormals()
    {
        // When recalculating normals, the original border normals and chnunks adjacent to them
        // have different values, blending them to solve this

        Vector3[] chunkNormals = meshFilter.mesh.normals;
        Vector3[] otherChunkNormals;

        List<GameObject> neighbors = world.GetAdjacentChunks(coord);

        int neighborCount = 0;

        foreach (GameObject adjacentChunk in neighbors)
        {
            neighborCount += adjacentChunk == null ? 0 : 1;
        }

        foreach (GameObject adjacentChunk in neighbors)
        {
            if (adjacentChunk != null)
            {
                Chunk adjacentChunkScript = adjacentChunk.GetComponent<Chunk>();

                int differenceX = adjacentChunkScript.coord.x - coord.x; // the id difference on the X axis between 2 chunks
                int differenceZ = adjacentChunkScript.coord.z - coord.z; // the id difference on the Z axis  between 2 chunks

                otherChunkNormals = adjacentChunkScript.meshFilter.mesh.normals;

                // Each chunk has (chunkWidth + 1) squared vertices, so the square root gives one
                // row length. For example, chunkWidth 16 gives 289 normals and a span of 17.
                int vertSpan = (int)Mathf.Sqrt(meshFilter.mesh.normals.Length); // this will give us the amount of vertices per row of chunk

                for (int i = 0; i < vertSpan; i++) // i is used to iterate borders, in this case it represents the values on the left/right, top/bottom
                {
                    int iA = 0; // border height to blend
                    int iB = 0;
                    int jA = 0; // depth of the border (blends 2nd row or 3rd etc)
                    int jB = 0;

                    // Only one axis differs for an adjacent chunk. X is checked first, so a
                    // neighbour differing on both axes would be treated as a left or right
                    // neighbour.
                    if (differenceX == 1) // if this chunk is to the right of this chunk
                    {
                        //Corresponding values are the current MeshFilter and the compared value 
                        iA = vertSpan - 1;
                        iB = 0;
                        jA = i;
                        jB = i;
                    }
                    else if (differenceX == -1) // if this chunk is to the left
                    {
                        iA = 0;
                        iB = vertSpan - 1;
                        jA = i;
                        jB = i;
                    }
                    else if (differenceZ == 1) // if this chunk is above this chunk
                    {
                        iA = i;
                        iB = i;
                        jA = vertSpan - 1;
                        jB = 0;
                    }
                    else if (differenceZ == -1) // if this chunk is below
                    {
                        iA = i;
                        iB = i;
                        jA = 0;
                        jB = vertSpan - 1;
                    }
                    else
                    {
                        Debug.Log("Error in getting neighbors");
                    }
                    // Indexes are row-major (row j, column i), matching the order CreateMeshData
                    // adds vertices, so the same border vertex is found in both chunks.
                    int vert1Index = jA * vertSpan + iA;    // vert 1 is the this chunk's normals 
                    int vert2Index = jB * vertSpan + iB;    // vert 2 is the neighbor chunk's normals

                    // blend both normal value using average
                    Vector3 thisChunksNormal = chunkNormals[vert1Index];
                    Vector3 otherChunksNormal = otherChunkNormals[vert2Index];
                    float blendedNormalX = (thisChunksNormal.x + otherChunksNormal.x) / 2; // average X
                    float blendedNormalY = (thisChunksNormal.y + otherChunksNormal.y) / 2; // average Y
                    float blendedNormalZ = (thisChunksNormal.z + otherChunksNormal.z) / 2; // average Z
                    Vector3 blendedNormal = new Vector3(blendedNormalX, blendedNormalY, blendedNormalZ); // make it a vector so we can use it
                    chunkNormals[vert1Index] = blendedNormal; // set the original chunks border normals to the new blended one
                    // The neighbour's edge is averaged too, so both sides of the seam end up with
                    // the same normal and no lighting line shows.
                    otherChunkNormals[vert2Index] = blendedNormal; // set the adjacent chunks border normals to the new blended one
                }
                // convert vert arrays back to normals
                adjacentChunkScript.meshFilter.mesh.SetNormals(new List<Vector3>(otherChunkNormals));
            }
        }
        GetComponent<MeshFilter>().mesh.SetNormals(new List<Vector3>(chunkNormals)); // syncing mesh edge normals to change seams
    }
    // Creates texturing data for a chunk
    private void TextureChunk()
    {
        // Code used to texture chunks
        for (int i = 0; i < vertices.Count; i++)
        {
            // The UV is the local x/z position, so one texture repeat covers one grid square
            // before the material scale is applied.
            uvs.Add(new Vector2(vertices[i].x, vertices[i].z)); // side noise
        }
    }

    // Get / Set methods 

    /// <summary>
    /// Active or deactivates the chunk, and by extension renders or unrenders it
    /// </summary>
    public bool isActive
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    /// <summary>
    /// Returns the position of the chunk.
    /// </summary>
    public Vector3 position
    {
        get { return gameObject.transform.position; }
    }

    public float GetHeightValue(int x, int z)
    {
        // This uses the same row-major layout as the vertex list. x and z must be in
        // 0..chunkWidth, otherwise the index lands in another row or outside the list.
        return vertices[z * (WorldData.chunkWidth + 1) + x].y;
    }

    [Server]
    public void SyncChunkWithClients()
    {
        // The coordinate is sent first, so clients build the chunk before the callback RPC
        // arrives.
        RpcSyncChunk(coord);
        RpcSyncChunkCallback();
    }
    [Server]
    public void SyncChunkWithClient(NetworkConnection connection)
    {
        // This is the single-connection version of the sync, for a player who joins after the
        // chunk was created.
        TargetSyncChunk(connection, coord);
        TargetSyncChunkCallback(connection);
    }

    [TargetRpc]
    private void TargetSyncChunkCallback(NetworkConnection connection)
    {
        // The host already built the chunk as the server, so it skips the client path to avoid
        // running the callback twice.
        if (isServer) { return; }

        world.CreateChunkCallback(gameObject);
    }
    [ClientRpc]
    private void RpcSyncChunkCallback()
    {
        if (isServer) { return; }

        world.CreateChunkCallback(gameObject);
    }
    [TargetRpc] 
    private void TargetSyncChunk(NetworkConnection connection, ChunkCoord coord)
    {
        // no need to reset neighbor chunks here (useful only for updating chunk after changes?) 

        if (isServer) { return; } // ignore this if host

        // World is looked up by object name because the reference is not sent over the network.
        world = GameObject.Find("World").GetComponent<World>();
        this.coord = coord;

        if (world == null)
        {
            Debug.LogError("(Client) Error: World is null! (" + name + ")");
            return;
        }
        // The coordinate must be set before this call, because position and mesh sampling depend
        // on it.
        CreateChunk();
    }
    [ClientRpc]
    private void RpcSyncChunk(ChunkCoord coord)
    {
        // no need to reset neighbor chunks here (useful only for updating chunk after changes?) 

        if (isServer) { return; } // ignore this if host

        world = GameObject.Find("World").GetComponent<World>();
        this.coord = coord;

        if (world == null)
        { 
            Debug.LogError("(Client) Error: World is null! (" + name + ")"); 
            return; 
        }
        CreateChunk();
    }

    [ClientRpc]
    private void RpcSyncObject(GameObject obj)
    {
    }
    /// <summary>
    /// This returns the live list, not a copy, so changing the result changes what the chunk
    /// tracks. An unknown tag gives a fresh empty list.
    /// </summary>
    public List<GameObject> GetObjects(string tag = "none")
    {
        if (objects == null || tagObjects == null) { return new List<GameObject>(); }
        if (tag == "none") { return objects; }
        if (!tagObjects.ContainsKey(tag)) { return new List<GameObject>(); }
        return tagObjects[tag];
    }
}

/// <summary>
/// A coordinate used to 'locate' chunks within the world.
/// </summary>
public class ChunkCoord
{
    public int x;
    public int z;

    /// <summary>
    /// Instantiates a new Chunk Coord of (0, 0)
    /// </summary>
    public ChunkCoord()
    {
        x = 0;
        z = 0;
    }

    /// <summary>
    /// Instantiates a new Chunk Coord of (thisX, thisZ)
    /// </summary>
    /// <param name="thisX"></param>
    /// <param name="thisZ"></param>
    public ChunkCoord(int thisX, int thisZ)
    {
        x = thisX;
        z = thisZ;
    }
    /// <summary>
    /// Returns true if equals, else false
    /// </summary>
    public bool Equals(ChunkCoord other)
    {
        // Compares by value, and a null argument returns false.
        if (other == null) { return false; }

        if (other.x == x && other.z == z)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// This is a text key for dictionaries. For example, x 3 and z -2 give "3,-2".
    /// </summary>
    public string Key { get { return x + "," + z; } }
}
