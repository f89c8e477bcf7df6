/*
 * Spawns a bullet with velocity direction times bulletSpeed and, when sendServer is set and the
 * player is alive, sends a ShootPacket with the origin, direction, synced timestamp and id. Remote
 * shots come through here with sendServer false.
 */
using MelroVik;
using UnityEngine;

public class ShootScript : MonoBehaviour
{

    [SerializeField] private GameObject bullet;

    [SerializeField] private float bulletSpeed;

    public void Shoot(Vector3 origin, Vector3 direction, bool sendServer)
    {
        GameObject bulletGO = Instantiate(bullet);
        // The bullet's facing comes from the main camera even when it replays a remote player's
        // shot.
        bulletGO.transform.rotation = Camera.main.transform.rotation;
        bulletGO.transform.position = origin;
        // direction is not normalized here, so its length scales the bullet's speed.
        bulletGO.GetComponent<Rigidbody>().velocity = direction * bulletSpeed;


        if (sendServer)
        {
            // The local bullet has already spawned; only the server report is skipped while dead.
            if (NetworkManager.instance.isDead)
                return;
            NetworkManager nm = NetworkManager.instance;
            ShootPacket packet = new ShootPacket(origin, direction, nm.GetTimeStamp(), nm.GetId());
            nm.SendNetMessage(packet, false, false);
        }

    }

}
