/*
 * Record for one remote player: nickname, latency and the NetworkController of that player's
 * spawned object.
 */
using UnityEngine;

public class NetPlayer
{
    public string nickName;
    public int latency;
    public NetworkController controller;


    /// <summary>
    /// latency is left at zero here.
    /// </summary>
    public NetPlayer(string nickName, NetworkController controller)
    {
        this.nickName = nickName;
        this.controller = controller;
    }
}
