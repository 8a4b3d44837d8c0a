// Stand-in for Unity Netcode for GameObjects (Unity.Netcode), not Netcode itself: written from ItemRecipes' callers.
// One machine is host and client; spawning only marks objects as spawned and the player object as the local one.
namespace Unity.Netcode
{
    public sealed class NetworkManager : UnityEngine.MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public ulong LocalClientId;
        public bool IsClient { get; private set; }
        public NetworkClient LocalClient { get; private set; }

        void Awake() => Singleton = this;

        public bool StartHost()
        {
            IsClient = true;
            LocalClient = new NetworkClient();
            return true;
        }
    }

    public sealed class NetworkClient
    {
        public NetworkObject PlayerObject { get; internal set; }
    }

    public sealed class NetworkObject : UnityEngine.MonoBehaviour
    {
        public bool IsSpawned { get; private set; }
        public bool IsLocalPlayer { get; private set; }

        public void Spawn() => IsSpawned = true;

        public void SpawnAsPlayerObject(ulong clientId)
        {
            NetworkManager net = NetworkManager.Singleton;
            IsSpawned = true;
            IsLocalPlayer = clientId == net.LocalClientId;
            if (IsLocalPlayer) net.LocalClient.PlayerObject = this;
        }
    }

    public abstract class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        NetworkObject Owner => GetComponentInParent<NetworkObject>();
        public bool IsSpawned => Owner is NetworkObject owner && owner.IsSpawned;
        public bool IsLocalPlayer => Owner is NetworkObject owner && owner.IsLocalPlayer;
    }

    public class NetworkVariable<T>
    {
        public NetworkVariable(T value = default) => Value = value;
        public T Value { get; set; }
    }
}
