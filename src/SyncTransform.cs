/*
 * Registers with TickRateManager and, on each tick, sends the object's position, velocity and
 * rotation to the server if any of them changed since the last send; nothing is sent while the
 * player is dead.
 */
using MelroVik;
using UnityEngine;

public class SyncTransform : MonoBehaviour, ITickable
{
    private Rigidbody rb;
    private Vector3 pos;
    private Quaternion rot;
    private Vector3 vel;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        TickRateManager.instance.AddToTickables(this);
    }

    /// <summary>
    /// Unregistering keeps the tick loop from calling a destroyed component.
    /// </summary>
    public void OnDestroy()
    {
        TickRateManager.instance.RemoveFromTickables(this);
    }

    public void Tick()
    {
        if (NetworkManager.instance.isDead)
            return;

        // Unity's == on Vector3 and Quaternion allows tiny differences, so near-identical states
        // send nothing.
        if (rb.velocity == vel && transform.position == pos && transform.rotation == rot)
            return;

        NetworkManager nm = NetworkManager.instance;

        SyncTransformPacket packet = new SyncTransformPacket(transform.position, rb.velocity, transform.rotation.eulerAngles, nm.GetTimeStamp(), nm.GetId());
        // Sent without retry or critical handling, so a failed send is dropped.
        nm.SendNetMessage(packet, false, false);
        // Fire and forget
        vel = rb.velocity;
        pos = rb.position;
        rot = transform.rotation;
    }
}
