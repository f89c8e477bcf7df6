/*
 * Drives the local player from keyboard and mouse: horizontal velocity comes from the movement
 * axes, jumping requires being grounded and nearly still vertically, and Fire1 spawns a bullet in
 * front of the camera and reports it to the server. Landing on a layer-3 surface whose normal
 * faces mostly up sets the grounded flag again.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    [Header("Movement Params")]
    [SerializeField] float speedV;
    [SerializeField] float speedH;
    [SerializeField] float jumpForce;

    [SerializeField] bool onGround;


    [SerializeField] GameObject cameraOb;

    private Rigidbody rb;

    private ShootScript shootScript;

    void Start()
    {
        rb = GetComponent<Rigidbody>();
        shootScript = GetComponent<ShootScript>();
    }

    void Update()
    {
        float horMovement = Input.GetAxis("Horizontal");
        float verMovement = Input.GetAxis("Vertical");

        // Horizontal velocity is replaced every frame while vertical speed is kept, so gravity and
        // jumps carry on; with Vertical at 1 and speedV 5 the player moves 5 units per second
        // forward.
        rb.velocity = transform.forward * verMovement * speedV + transform.right * horMovement * speedH + new Vector3(0,rb.velocity.y,0);

        // Both checks are needed: onGround alone could allow a second jump while still rising from
        // the first.
        if (Input.GetButtonDown("Jump") && Mathf.Abs(rb.velocity.y) < 0.1f && onGround)
        {
            rb.velocity += transform.up * jumpForce;
            onGround = false;
        }


        if (Input.GetButtonDown("Fire1"))
        {

            // The bullet starts 1.5 units ahead of the player along the camera's forward, which is
            // also its direction.
            shootScript.Shoot(transform.position + cameraOb.transform.forward * 1.5f, cameraOb.transform.forward, true);
            
        }
    }

    public void PositionCorrector(Vector3 correctedPos)
    {
        transform.position = correctedPos;
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Once grounded, further contacts are ignored until the next jump clears the flag.
        if (onGround)
            return;

        if(collision.gameObject.layer == 3) // ground layer
        {
            foreach (ContactPoint cp in collision.contacts)
            {
                // A dot product above 0.5 means the contact normal is within 60 degrees of the
                // player's up.
                if (Vector3.Dot(transform.up, cp.normal.normalized) > 0.5f)
                {
                    onGround = true;
                }
            }

        }
    }
}
