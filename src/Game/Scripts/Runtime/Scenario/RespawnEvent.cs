/*
 * Event data naming the network identity of whoever revived the player.
 */
using UnityEngine.Networking;

public struct RespawnEvent
{
    public NetworkIdentity Reviver;

    public RespawnEvent(NetworkIdentity reviver)
    {
        Reviver = reviver;
    }
}
