/*
 * Sends fixed sample packets through NetworkManager on key presses: L a transform sync, K a shot,
 * J a new player. Each is sent with retry and critical set, so a failed write is retried and, if
 * it keeps failing, disconnects and loads scene 2.
 */
using MelroVik;
using UnityEngine;


public class NetTestRequester : MonoBehaviour
{
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.L))
        {
            NetworkManager nm = NetworkManager.instance;

            // The literal vectors, timestamp and id are sample values; nothing is read from the
            // scene.
            SyncTransformPacket st = new SyncTransformPacket(new Vector3(1, 2, 3), new Vector3(4, 5, 6), new Vector3(7, 8, 9), 0, 1);
            nm.SendNetMessage(st, true, true);
        }


        if (Input.GetKeyDown(KeyCode.K))
        {
            NetworkManager nm = NetworkManager.instance;

            ShootPacket shootPacket = new ShootPacket(new Vector3(1, 2, 3), new Vector3(4, 5, 6), 0, 1);
            nm.SendNetMessage(shootPacket, true, true);
        }

        if (Input.GetKeyDown(KeyCode.J))
        {
            NetworkManager nm = NetworkManager.instance;

            NewPlayerPacket newPlayerPacket = new NewPlayerPacket(1, "Porra", new Vector3(1, 2, 3));
            nm.SendNetMessage(newPlayerPacket, true, true);
        }
    }
}
