// Stand-in for the MLAPI networking package and its Photon Realtime transport: one host per
// process. StartHost spawns the player prefab owned by the local client; RPCs run in place, as
// they do on a host; network variables raise OnValueChanged. Nothing leaves the process.
using System;
using UnityEngine;

namespace MLAPI
{
    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsHost => NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost;
        public bool IsServer => IsHost;
        // The local client owns everything the one host spawns.
        public bool IsOwner => IsHost;
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton;
        public GameObject PlayerPrefab;
        public bool IsHost;
        public ulong LocalClientId;
        public event Action<ulong> OnClientDisconnectCallback;
        GameObject jugador;

        void OnEnable() { Singleton = this; }

        public void StartHost()
        {
            IsHost = true;
            jugador = Instantiate(PlayerPrefab, null);
        }

        public void StopHost()
        {
            Destroy(jugador);
            jugador = null;
            IsHost = false;
        }

        public void StopClient()
        {
            StopHost();
            OnClientDisconnectCallback?.Invoke(LocalClientId);
        }
    }
}

namespace MLAPI.Messaging
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }
}

namespace MLAPI.NetworkVariable
{
    public enum NetworkVariablePermission { Everyone, ServerOnly, OwnerOnly }

    public class NetworkVariableSettings
    {
        public NetworkVariablePermission ReadPermission;
        public NetworkVariablePermission WritePermission;
    }

    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;
        T valor;

        public NetworkVariable(NetworkVariableSettings settings = null, T value = default(T)) { valor = value; }

        public T Value
        {
            get { return valor; }
            set
            {
                T previo = valor;
                valor = value;
                if (!Equals(previo, value)) { OnValueChanged?.Invoke(previo, value); }
            }
        }
    }

    public class NetworkVariableString : NetworkVariable<string>
    {
        public NetworkVariableString(NetworkVariableSettings settings = null, string value = "") : base(settings, value) { }
    }

    public class NetworkVariableBool : NetworkVariable<bool>
    {
        public NetworkVariableBool(NetworkVariableSettings settings = null, bool value = false) : base(settings, value) { }
    }

    public class NetworkVariableInt : NetworkVariable<int>
    {
        public NetworkVariableInt(NetworkVariableSettings settings = null, int value = 0) : base(settings, value) { }
    }
}

namespace MLAPI.Transports.PhotonRealtime
{
    public class PhotonRealtimeTransport : MonoBehaviour
    {
        public string RoomName;
    }
}
