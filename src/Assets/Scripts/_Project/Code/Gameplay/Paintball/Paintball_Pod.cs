/*
 * Counts as local when offline, or when online and this object is owned here.
 */
using Unity.Netcode;

public class Paintball_Pod : NetworkBehaviour
{
    public bool IsLocal => Utils.IsOffline || (Utils.IsOnline && NetworkObject.IsOwner);
}
