using UnityEngine;

public class PredictionMovement : MonoBehaviour
{
    [SerializeField] float thresholdDistance;
    [SerializeField] float snappingDistance;
    float receivedVelMag;
    Vector3 receivedPos;
    Vector3 newPosVel;
    Vector3 velocity;
    float adjustmentDistance;
    float walkedDistance;
    bool pathCorrected;
    Rigidbody rb;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
    }

    public void UpdatePosVel(Vector3 pos, Vector3 vel, Vector3 rot, long timeStamp)
    {
        pathCorrected = false;
        receivedPos = pos;
        newPosVel = pos - transform.position; // Vector from current position to where it was sent
        if (newPosVel.magnitude > snappingDistance) // Too far away, i think it's just better to snap
        {
            // After a snap no offset is left to correct, so FixedUpdate keeps the plain received
            // velocity.
            newPosVel = Vector3.zero;
            transform.position = pos;
            pathCorrected = true;
        }

        velocity = newPosVel + vel; // toward the correct position in the given time
        transform.rotation = Quaternion.Euler(rot.x, rot.y, rot.z);

        // The correction runs until the distance walked equals |velocity|, which takes about one
        // second. At 3 units/s with a 0.02 s step, it ends after 50 steps.
        adjustmentDistance = Mathf.Abs(velocity.magnitude);
        walkedDistance = 0;

        receivedVelMag = Mathf.Abs(vel.magnitude);
    }


    /// <summary>
    /// Updates the current velocity
    /// </summary>
    private void FixedUpdate()
    {
        if (!pathCorrected)
        {
            if (walkedDistance < adjustmentDistance)
            {
                walkedDistance += (Time.fixedDeltaTime * velocity).magnitude;
            }
            else
            {
                pathCorrected = true;
                // Removes the offset added in UpdatePosVel, leaving only the sender's velocity.
                velocity -= newPosVel; // Stop the correction of current distance;
            }
        }

        rb.velocity = velocity;

        if (receivedVelMag < 0.5f && (receivedPos - transform.position).magnitude < thresholdDistance) // Correction speed limit;
        {
            velocity = Vector3.zero;
            rb.velocity = velocity;
        }
    }
}
