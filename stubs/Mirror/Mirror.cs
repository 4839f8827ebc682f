// Stand-in for the Mirror networking library: one host, the server and its one local client on the same objects.
// Not Mirror's code; written from what the game's scripts call. A Command, ClientRpc or TargetRpc is a plain
// method call that runs in place, as it does for a host; the attributes are markers.
using System;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute
    {
        public bool ignoreAuthority;
    }

    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ServerCallbackAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientCallbackAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { }

    public class NetworkConnection
    {
        public int connectionId;
        public NetworkIdentity identity { get; internal set; } // the connection's player
    }

    public class NetworkConnectionToClient : NetworkConnection
    {
        public NetworkConnectionToClient(int connectionId)
        {
            this.connectionId = connectionId;
        }
    }

    public class NetworkIdentity : Behaviour
    {
        public bool isLocalPlayer { get; internal set; }
        public bool hasAuthority { get; internal set; }
        public NetworkConnectionToClient connectionToClient { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public bool isLocalPlayer => netIdentity != null && netIdentity.isLocalPlayer;
        public bool hasAuthority => netIdentity != null && netIdentity.hasAuthority;
        public NetworkConnectionToClient connectionToClient => netIdentity != null ? netIdentity.connectionToClient : null;

        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }
    }

    public static class NetworkServer
    {
        public static bool active { get; private set; }
        public static NetworkConnectionToClient localConnection { get; private set; }

        // For the host program (Mirror's NetworkManager does this): the server and its local client start.
        public static void StartHost()
        {
            active = true;
            NetworkClient.active = true;
            localConnection = new NetworkConnectionToClient(0);
        }

        public static void Spawn(GameObject obj, NetworkConnection ownerConnection = null)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (identity != null && ownerConnection is NetworkConnectionToClient owner) identity.connectionToClient = owner;
        }

        public static void UnSpawn(GameObject obj) { }

        // The player becomes the connection's local player, with authority.
        public static bool AddPlayerForConnection(NetworkConnectionToClient connection, GameObject player)
        {
            NetworkIdentity identity = player.GetComponent<NetworkIdentity>();
            identity.isLocalPlayer = true;
            identity.hasAuthority = true;
            connection.identity = identity;
            Spawn(player, connection);
            return true;
        }
    }

    public static class NetworkClient
    {
        public static bool active { get; internal set; }
    }
}
