using System.Collections.Generic;
using UnityEngine;
using Mirror;

/*
    CHUNK OBJECT
    Everything a chunk holds: spawned objects, placed objects and players.
*/
public class ChunkObject : NetworkBehaviour
{
    public string objectType; // the kind of object, used by the spawn relations of world generation
    public bool spawnNormal; // placed along the normal of the ground instead of upright
    public List<GameObject> otherPartsOfObject = new List<GameObject>();

    // Parenting is not sent by Mirror, so the server tells the clients which chunk holds this object
    public void SyncChunkObject()
    {
        if (!isServer || transform.parent == null) { return; }

        RpcSyncChunkObject(transform.parent.gameObject);
    }

    [ClientRpc]
    private void RpcSyncChunkObject(GameObject chunk)
    {
        if (isServer) { return; } // the host already parented it as the server

        transform.SetParent(chunk.transform);
    }

    // The object joins the chunk on every peer
    [ClientRpc]
    public void RpcMoveToChunk(GameObject chunk)
    {
        chunk.GetComponent<Chunk>().AddObjectToChunk(gameObject);
    }
}
