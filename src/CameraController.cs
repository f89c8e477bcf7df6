/*
 * Mouse-look: locks the cursor on start, then each frame turns the parent about its Y axis from
 * Mouse X and pitches this object from Mouse Y.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    [Header("Header")]
    [SerializeField] float sensivity;


    void Start()
    {
        Cursor.lockState = CursorLockMode.Locked;
    }

    void Update()
    {
        float movX = Input.GetAxis("Mouse X");
        float movY = Input.GetAxis("Mouse Y");

        transform.parent.rotation = Quaternion.Euler(transform.parent.rotation.eulerAngles + new Vector3(0, sensivity * movX, 0));
        // Mouse Y is negated, so moving the mouse up lowers the X angle and tilts the view upward.
        transform.rotation = Quaternion.Euler(transform.rotation.eulerAngles + new Vector3(sensivity * -movY,0,0));
    }
}
