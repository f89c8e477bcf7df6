/*
 * Sits on each spawned remote-player object: PlayerManager finds it by id and passes it that
 * player's packets, which it forwards to the sibling PredictionMovement and ShootScript cached in
 * Start.
 */
using MelroVik;
using UnityEngine;

public class NetworkController : MonoBehaviour
{
    PredictionMovement predictionMovement;
    ShootScript shootScript;

    /// <summary>
    /// Assigned by PlayerManager.CreateNewPlayer; it is the server's slot index and is also sent
    /// back in damage reports.
    /// </summary>
    public int id;

    void Start()
    {
        predictionMovement = GetComponent<PredictionMovement>();
        shootScript = GetComponent<ShootScript>();
    }

    public void Prediction(SyncTransformPacket packet)
    {
        predictionMovement.UpdatePosVel(packet.position, packet.velocity, packet.rotation, packet.timeStamp);
    }

    public void Shoot(ShootPacket packet)
    {
        // sendServer is false, so a remote player's shot is shown locally but not sent back to the
        // server.
        shootScript.Shoot(packet.position, packet.dir, false);
    }
}
