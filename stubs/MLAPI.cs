// Plain stand-in for the MLAPI networking library: one process plays every peer, so there are no sockets.
// StartClient plays the remote host this client reaches, which runs this same game and so the same approval check.
using System;
using System.Collections.Generic;
using MLAPI.Configuration;
using MLAPI.Connection;
using UnityEngine;

namespace MLAPI
{
    public class NetworkManager : MonoBehaviour
    {
        public delegate void ConnectionApprovedDelegate(bool createPlayerObject, ulong? playerPrefabHash, bool approved, Vector3? position, Quaternion? rotation);

        public static NetworkManager Singleton { get; private set; }
        public NetworkConfig NetworkConfig = new NetworkConfig();
        public readonly Dictionary<ulong, NetworkClient> ConnectedClients = new Dictionary<ulong, NetworkClient>();
        public event Action<byte[], ulong, ConnectionApprovedDelegate> ConnectionApprovalCallback;
        public ulong LocalClientId { get; private set; }
        public bool IsListening { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsHost { get; private set; }
        public bool IsClient { get; private set; }

        private void Awake()
        {
            // The first one becomes Singleton and is kept across scene loads; a later one removes itself.
            if (Singleton == null)
            {
                Singleton = this;
                DontDestroyOnLoad(gameObject);
            }
            else Destroy(gameObject);
        }

        public void StartHost()
        {
            IsListening = IsServer = IsHost = IsClient = true;
            LocalClientId = 0;
            // The host's own connection is always accepted; the answer still places its player.
            Connect(0, approved =>
            {
                if (!approved) Debug.Log("The host's own connection was refused by the approval check; the host is accepted all the same.");
                return true;
            });
        }

        public void StartClient()
        {
            Connect(1, approved =>
            {
                if (!approved)
                {
                    Debug.Log("Connection refused by the host's approval check.");
                    return false;
                }
                IsListening = IsClient = true;
                IsServer = IsHost = false;
                LocalClientId = 1;
                return true;
            });
        }

        private void Connect(ulong clientId, Func<bool, bool> accept)
        {
            bool decided = false;
            ConnectionApprovedDelegate answer = (createPlayerObject, prefabHash, approved, position, rotation) =>
            {
                if (decided) return;
                decided = true;
                if (!accept(approved)) return;
                var client = new NetworkClient { ClientId = clientId };
                ConnectedClients[clientId] = client;
                if (createPlayerObject && NetworkConfig.PlayerPrefab != null)
                {
                    var player = Instantiate(NetworkConfig.PlayerPrefab, position ?? Vector3.zero, rotation ?? Quaternion.identity);
                    client.PlayerObject = player.GetComponent<NetworkObject>();
                    if (client.PlayerObject != null)
                    {
                        client.PlayerObject.OwnerClientId = clientId;
                        client.PlayerObject.IsPlayerObject = true;
                    }
                }
            };
            if (ConnectionApprovalCallback == null) answer(true, null, true, null, null);
            else ConnectionApprovalCallback(NetworkConfig.ConnectionData, clientId, answer);
        }

        /// <summary>Server only, as in MLAPI: a client leaves with StopClient.</summary>
        public void DisconnectClient(ulong clientId)
        {
            if (!IsServer) throw new InvalidOperationException("Only the server can disconnect clients.");
            if (ConnectedClients.TryGetValue(clientId, out var client))
            {
                ConnectedClients.Remove(clientId);
                if (client.PlayerObject != null) Destroy(client.PlayerObject.gameObject);
            }
            if (clientId == LocalClientId) StopClient();
        }

        /// <summary>Networking stops and the player objects go.</summary>
        public void StopClient()
        {
            foreach (var other in ConnectedClients.Values)
                if (other.PlayerObject != null) Destroy(other.PlayerObject.gameObject);
            ConnectedClients.Clear();
            IsListening = IsServer = IsHost = IsClient = false;
        }
    }

    public sealed class NetworkObject : MonoBehaviour
    {
        public ulong OwnerClientId { get; internal set; }
        public bool IsPlayerObject { get; internal set; }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
        public bool IsHost => NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost;

        /// <summary>Its object's NetworkObject is the local client's player object.</summary>
        public bool IsLocalPlayer
        {
            get
            {
                var manager = NetworkManager.Singleton;
                var networkObject = GetComponent<NetworkObject>();
                return manager != null && manager.IsListening && networkObject != null && networkObject.IsPlayerObject
                    && manager.ConnectedClients.TryGetValue(manager.LocalClientId, out var client) && client.PlayerObject == networkObject;
            }
        }
    }
}

namespace MLAPI.Configuration
{
    public class NetworkConfig
    {
        public byte[] ConnectionData = new byte[0];
        public GameObject PlayerPrefab;
    }
}

namespace MLAPI.Connection
{
    public class NetworkClient
    {
        public ulong ClientId;
        public NetworkObject PlayerObject;
    }
}

namespace MLAPI.Messaging
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute { public bool RequireOwnership = true; }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }
}

namespace MLAPI.NetworkVariable
{
    public enum NetworkVariablePermission { Everyone, ServerOnly, OwnerOnly }

    public class NetworkVariableSettings
    {
        public NetworkVariablePermission WritePermission = NetworkVariablePermission.ServerOnly;
    }

    /// <summary>A value whose change is reported through OnValueChanged; settings are kept, not enforced.</summary>
    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        public readonly NetworkVariableSettings Settings;
        private T _value;

        public NetworkVariable() : this(new NetworkVariableSettings(), default) { }
        public NetworkVariable(T value) : this(new NetworkVariableSettings(), value) { }
        public NetworkVariable(NetworkVariableSettings settings, T value) { Settings = settings; _value = value; }

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                T previous = _value;
                _value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public class NetworkVariableBool : NetworkVariable<bool>
    {
        public NetworkVariableBool() { }
        public NetworkVariableBool(bool value) : base(value) { }
        public NetworkVariableBool(NetworkVariableSettings settings, bool value) : base(settings, value) { }
    }

    public class NetworkVariableFloat : NetworkVariable<float>
    {
        public NetworkVariableFloat() { }
        public NetworkVariableFloat(float value) : base(value) { }
    }

    public class NetworkVariableString : NetworkVariable<string>
    {
        public NetworkVariableString() : base("") { }
        public NetworkVariableString(NetworkVariableSettings settings, string value) : base(settings, value) { }
    }
}

namespace MLAPI.Transports.UNET
{
    public class UNetTransport : MonoBehaviour
    {
        public string ConnectAddress = "127.0.0.1";
        public int ConnectPort = 7777;
        public int ServerListenPort = 7777;
    }
}
