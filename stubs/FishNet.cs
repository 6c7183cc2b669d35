// Stand-in for FishNet, the game's networking: only whether this machine owns an object.
namespace FishNet.Object
{
    public class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        // Set by the host: true on the local player's own objects.
        public bool IsOwner;
    }
}
