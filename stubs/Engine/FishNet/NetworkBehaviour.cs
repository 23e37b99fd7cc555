// Stand-in for FishNet's networked behaviour and connection (FishNet.Object, FishNet.Connection), written for this project's build and tests.
using FishNet.Connection;

namespace FishNet.Object
{
    public abstract class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        public bool IsServerInitialized { get; set; }
        public bool IsClientInitialized { get; set; }
        public NetworkConnection Owner { get; set; }
    }
}

namespace FishNet.Connection
{
    public class NetworkConnection
    {
        public NetworkConnection(int clientId, bool isLocalClient)
        {
            ClientId = clientId;
            IsLocalClient = isLocalClient;
        }

        public int ClientId { get; }
        public bool IsLocalClient { get; }
    }
}
