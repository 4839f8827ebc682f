/*
 * Lets the local player preview a spawnable prefab as a ghost that follows the mouse, then asks
 * the server to spawn the real networked object. StartPlaceObject creates the ghost from
 * game.spawnablePrefabs. Each frame, Update moves the ghost onto the surface under the cursor and
 * sets its material flag from IsValidPlacement, which checks distance to the player, tilt and the
 * hit layer. PlaceObject spawns directly on a host or sends CmdPlaceObject from a client, and in
 * both cases ends the session. The server repeats the distance and slope checks, spawns through
 * NetworkServer and hands the object to its chunk.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;

public class ObjectPlacementManager : NetworkBehaviour {
    public Game game;

    /// <summary>
    /// Key of the prefab being previewed. It is empty whenever no ghost exists and is reset by
    /// DestroyGhost.
    /// </summary>
    private string prefabKey = "";
    private GameObject ghostObject;
    /// <summary>
    /// Renderers of the ghost and of its extra parts, gathered in CreateGhost so
    /// UpdateValidPlacement can recolour them all. The list is cleared together with the ghost.
    /// </summary>
    private List<Renderer> objectRenderers = new List<Renderer>();

    public float minPlacementDistance = 0;
    public float maxPlacementDistance = 4;
    public float maxSlope = 50;
    /// <summary>
    /// IsValidPlacement accepts any surface when this is -1; otherwise the surface under the cursor
    /// must be on this layer.
    /// </summary>
    private int targetLayer = 3;
    /// <summary>
    /// Layer of the surface last hit by the cursor ray. If the ray later misses, the old value is
    /// kept.
    /// </summary>
    private int hitLayer;


    private void Start() {
    }

    private void Update() {
        if (!IsReady())
            return;

        if (ghostObject != null) {
            UpdateGhostPosition();
            UpdateValidPlacement();
        }
    }

    private void UpdateGhostPosition() {
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;
        // CreateGhost moves every ghost part onto the layer excluded here, so the ray passes
        // through the ghost and lands on the surface behind it. On a miss the ghost stays where it
        // was.
        if (Physics.Raycast(ray, out hit, 100f, ~LayerMask.GetMask("Ignore Raycast"))) {
            if (game.objectPlacementManager.IsPlacingObject()) {
                ghostObject.transform.position = hit.point;
                hitLayer = hit.transform.gameObject.layer;
                if (ghostObject.GetComponent<ChunkObject>().spawnNormal)
                    ghostObject.transform.rotation = Quaternion.FromToRotation(ghostObject.transform.up, hit.normal) * ghostObject.transform.rotation;
            }
        }
    }

    public void StartPlaceObject(string prefabKey) {
        if (!IsReady())
            return;

        if (!game.spawnablePrefabs.ContainsKey(prefabKey)) {
            Debug.LogError("Attempted to spawn object that doesn't exist in list of spawnables. Key: " + prefabKey);
            return;
        }

        // Starting a new preview while one is active discards the old ghost first, so only one
        // ghost exists at a time.
        if (IsPlacingObject())
            StopPlaceObject();

        this.prefabKey = prefabKey;
        CreateGhost();
    }

    public void StopPlaceObject() {
        DestroyGhost();
    }

    public bool IsPlacingObject() {
        return ghostObject != null;
    }


    private void CreateGhost() {
        // A plain local Instantiate, not spawned on the network, so only this client sees the
        // ghost.
        ghostObject = Instantiate(game.spawnablePrefabs[prefabKey]);

        List<GameObject> activationList = new List<GameObject>();
        activationList.Add(ghostObject);
        foreach (GameObject go in ghostObject.GetComponent<ChunkObject>().otherPartsOfObject) {
            activationList.Add(go);
        }

        ghostObject.GetComponent<Interactable>().isLocal = true;

        // Every part must carry a Renderer and a Collider, because both are used without checks.
        // The collider is turned off so the ghost cannot collide with anything while it follows
        // the cursor.
        foreach (GameObject go in activationList) {
            Renderer r = go.GetComponent<Renderer>();
            objectRenderers.Add(r);
            go.layer = 2; // Ignore raycast
            go.GetComponent<Collider>().enabled = false;
            // Reading Renderer.material gives each renderer its own material instance, so the
            // later SetInt calls affect only the ghost and not other users of the prefab's
            // material.
            r.material.shader = Shader.Find("Shader Graphs/PlacementShader");
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }

    public void PlaceObject() {
        if (!IsPlacingObject() || !IsValidPlacement())
            return;

        // The pose comes from the ghost itself. The ghost is destroyed right after the request,
        // whether or not the server accepts it.
        if (isServer)
            ServerPlaceObject(prefabKey, ghostObject.transform.position, ghostObject.transform.rotation);
        else
            CmdPlaceObject(prefabKey, ghostObject.transform.position, ghostObject.transform.rotation);


        DestroyGhost();
    }

    [Command(ignoreAuthority = true)]
    private void CmdPlaceObject(string prefabKey, Vector3 position, Quaternion rotation, NetworkConnectionToClient sender = null) {
        Debug.Log("PrefabIndex: " + prefabKey + " position: " + position + " rotation: " + rotation);

        // The server checks the placement too: by a player, within its reach and not too steep
        if (sender.identity == null)
            return;
        // The server measures from the sender's own player object, not from the local player. For
        // example, with maxPlacementDistance 4, a position 5 units from the sender is dropped
        // silently. The layer check is not repeated here.
        float distToPlayer = Vector3.Distance(position, sender.identity.transform.position);
        if (distToPlayer < minPlacementDistance || distToPlayer > maxPlacementDistance || Vector3.Angle(rotation * Vector3.up, Vector3.up) > maxSlope)
            return;

        ServerPlaceObject(prefabKey, position, rotation);
    }

    [Server]
    private void ServerPlaceObject(string prefabKey, Vector3 position, Quaternion rotation) {
        if (prefabKey == null || !game.spawnablePrefabs.ContainsKey(prefabKey)) {
            Debug.LogError("Attempted to spawn object that doesn't exist in list of spawnables. Key: " + prefabKey);
            return;
        }

        GameObject obj = Instantiate(game.spawnablePrefabs[prefabKey], position, rotation);
        NetworkServer.Spawn(obj);

        // Gives the spawned object the prefab's plain name in place of the name Instantiate
        // assigns to copies.
        obj.name = game.spawnablePrefabs[prefabKey].name;

        World world = game.world.GetComponent<World>();
        // The chunk is chosen from the object's world position as reported by World.
        obj.GetComponent<ChunkObject>().RpcMoveToChunk(world.GetChunkFromCoord(obj.transform.position));
    }


    public void RotateGhost(float amount) {
        // Spins about the local y axis by the given degrees; Player passes plus or minus 15 per
        // scroll step. The callers check IsPlacingObject first, because a ghost must exist here.
        ghostObject.transform.Rotate(new Vector3(0, amount, 0));
    }

    private void UpdateValidPlacement() {
        if (IsValidPlacement()) {
            foreach (Renderer r in objectRenderers) {
                r.material.SetInt("Boolean_23949A52", 1);
            }
        } else {
            foreach (Renderer r in objectRenderers) {
                r.material.SetInt("Boolean_23949A52", 0);
            }
        }
    }

    private bool IsValidPlacement() {
        float distToPlayer = GetDistToPlayer();
        float angle = Vector3.Angle(ghostObject.transform.up, Vector3.up);

        // With the defaults 0 to 4 units and 50 degrees, a ghost 3 units away on a 30 degree slope
        // passes. The same ghost at 60 degrees fails.
        return (distToPlayer >= minPlacementDistance && distToPlayer <= maxPlacementDistance) &&
            (angle <= maxSlope) &&
            (targetLayer == -1 || hitLayer == targetLayer);
    }

    private bool IsReady() {
        // Unity's object truth test is false for both null and destroyed references, so placement
        // waits until the game, player and world all exist.
        return game && game.player && game.world;
    }

    private float GetDistToPlayer() {
        return Vector3.Distance(ghostObject.transform.position, game.player.transform.position);
    }

    private void DestroyGhost() {
        // Clearing the reference makes IsPlacingObject false at once, even though Unity destroys
        // the object at the end of the frame.
        Destroy(ghostObject);
        prefabKey = "";
        ghostObject = null;
        objectRenderers.Clear();
    }
}
