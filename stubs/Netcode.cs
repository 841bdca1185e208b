// Stand-in for Netcode for GameObjects (Unity.Netcode and its Components and Transports.UTP).
// Players meet through the relay folder of Services.cs: the host spawns a player for each client
// that joined its allocation, and a client spawns its own. Nothing else crosses processes:
// NetworkVariables and Rpcs act on the copy in the process that calls them. Not Unity's code.
using System;
using System.Collections.Generic;
using Unity.Services.Relay;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkClient { public NetworkObject PlayerObject; }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public GameObject PlayerPrefab;
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public ulong LocalClientId { get; private set; }
        public readonly Dictionary<ulong, NetworkClient> ConnectedClients = new Dictionary<ulong, NetworkClient>();
        public event Action<ulong> OnClientConnectedCallback;
        ulong nextClient = 1;

        void Awake() => Singleton = this;

        /// <summary>
        /// Always returns true and spawns the host's player at once, whereas Netcode's StartHost
        /// can return false when it fails to start.
        /// </summary>
        public bool StartHost() {
            IsServer = IsClient = true;
            Connect(0);
            return true;
        }

        public bool StartClient() {
            IsClient = true;
            LocalClientId = GetComponent<Transports.UTP.UnityTransport>().ClientId;
            Connect(LocalClientId);
            return true;
        }

        // The host takes, in order, the clients that have joined its allocation.
        void Update() {
            while (IsServer && GetComponent<Transports.UTP.UnityTransport>().HasJoined(nextClient)) Connect(nextClient++);
        }

        void Connect(ulong clientId) {
            var player = Instantiate(PlayerPrefab, PlayerPrefab.transform.position, PlayerPrefab.transform.rotation).GetComponent<NetworkObject>();
            player.OwnerClientId = clientId;
            ConnectedClients[clientId] = new NetworkClient { PlayerObject = player };
            OnClientConnectedCallback?.Invoke(clientId);
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; internal set; }
        /// <summary>
        /// Only makes the server the owner; Netcode's Spawn also replicates the object to clients
        /// and honours destroyWithScene, which is ignored here.
        /// </summary>
        public void Spawn(bool destroyWithScene = false) => OwnerClientId = 0;
        public void Despawn(bool destroy = true) => Destroy(gameObject);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject {
            get {
                for (Transform t = transform; t != null; t = t.parent)
                    if (t.GetComponent<NetworkObject>() is NetworkObject o) return o;
                return null;
            }
        }
        public ulong OwnerClientId => NetworkObject.OwnerClientId;
        public bool IsOwner => NetworkManager.Singleton.IsClient && OwnerClientId == NetworkManager.Singleton.LocalClientId;
        public bool IsOwnedByServer => OwnerClientId == 0;
        public bool IsServer => NetworkManager.Singleton.IsServer;
        public bool IsClient => NetworkManager.Singleton.IsClient;
        public bool IsHost => NetworkManager.Singleton.IsHost;
    }

    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        T value;

        /// <summary>
        /// Both permissions are ignored: Netcode refuses a write from a process without write
        /// permission, while here every write goes through.
        /// </summary>
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server) { this.value = value; }

        public T Value {
            get => value;
            set {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public class NetworkList<T>
    {
        readonly List<T> items;
        public NetworkList(IEnumerable<T> values = null, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server) { items = new List<T>(values); }
        public int Count => items.Count;
        public void Add(T item) => items.Add(item);
    }

    public enum RpcDelivery { Reliable, Unreliable }
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; public RpcDelivery Delivery; }
    public class ClientRpcAttribute : Attribute { }
}

namespace Unity.Netcode.Components
{
    /// <summary>
    /// Synchronises nothing, and Interpolate has no effect, unlike Netcode's NetworkTransform.
    /// </summary>
    public class NetworkTransform : NetworkBehaviour
    {
        public bool Interpolate = true;
        protected virtual bool OnIsServerAuthoritative() => true;
    }
}

namespace Unity.Netcode.Transports.UTP
{
    // Connects through the relay folder: the allocation names the host, the connection data the
    // client's slot in it.
    public class UnityTransport : MonoBehaviour
    {
        Guid allocation;
        byte[] connection;

        /// <summary>
        /// Only the allocation ID and connection data are kept; address, port, key, host data and
        /// isSecure are ignored, whereas Unity Transport uses them to reach the relay.
        /// </summary>
        public void SetRelayServerData(string ipv4Address, ushort port, byte[] allocationIdBytes, byte[] keyBytes, byte[] connectionDataBytes,
            byte[] hostConnectionDataBytes = null, bool isSecure = false) {
            allocation = new Guid(allocationIdBytes);
            connection = connectionDataBytes;
        }

        public void SetClientRelayData(string ipAddress, ushort port, byte[] allocationIdBytes, byte[] keyBytes, byte[] connectionDataBytes,
            byte[] hostConnectionDataBytes, bool isSecure = false) =>
            SetRelayServerData(ipAddress, port, allocationIdBytes, keyBytes, connectionDataBytes, hostConnectionDataBytes, isSecure);

        internal ulong ClientId => BitConverter.ToUInt32(connection);
        internal bool HasJoined(ulong clientId) => System.IO.File.Exists(RelayService.SlotFile(allocation, clientId));
    }
}
