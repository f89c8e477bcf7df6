/*
 * Keeps a rigidbody standing on whatever surface lies beneath it, using a custom gravity that
 * pulls along the object's own down axis rather than world down.
 */
using MelroVik;
using UnityEngine;

public class GravityTester : MonoBehaviour
{
    public GameObject g;
    Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    private void FixedUpdate()
    {
        // Starts the probe at the bottom of the object: half its local Y scale below the centre,
        // along local down.
        Vector3 origin = transform.position + (transform.localScale.y * -transform.up) / 2;

        Debug.DrawLine(origin, origin + (-transform.up * .5f), Color.red);

        // Within 0.5 units of surface below, the object is turned so its up axis matches the
        // surface normal.
        if (Physics.Raycast(origin, -transform.up, out RaycastHit hit, .5f))
        {
            Quaternion rot = Quaternion.FromToRotation(transform.up, hit.normal) * transform.rotation;
            transform.rotation = rot;
        }
        // Applied every physics step along the possibly re-aligned down axis, so gravity follows
        // the surface.
        rb.AddForce(-transform.up * 9.81f);
    }
}
