// Stand-in for Mirror networking: every client is in this process, as in host mode, so a
// [Command] runs directly and a SyncVar or SyncList is a plain field or List.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SyncVarAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class CommandAttribute : Attribute { }

    public class SyncList<T> : List<T> { }

    public class NetworkConnectionToClient
    {
        public readonly int connectionId;
        public NetworkConnectionToClient(int connectionId) { this.connectionId = connectionId; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.active;
        public virtual void OnStartLocalPlayer() { }
    }

    public static class NetworkServer
    {
        public static bool active;
        public static readonly Dictionary<int, NetworkConnectionToClient> connections = new Dictionary<int, NetworkConnectionToClient>();

        public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            connections[conn.connectionId] = conn;
            // Calls OnStartLocalPlayer for every added player, while Mirror calls it only on the
            // client that owns the player object.
            player.GetComponent<NetworkBehaviour>().OnStartLocalPlayer();
        }

        internal static void Reset()
        {
            active = false;
            connections.Clear();
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public void StartHost()
        {
            NetworkServer.active = true;
            OnStartServer();
        }

        public virtual void OnStartServer() { }
    }
}
