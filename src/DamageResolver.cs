/*
 * Bridges a player object to the network and health code: it reports hits on remote players to
 * PlayerManager and passes server health values to Health.
 */
using UnityEngine;

public class DamageResolver : MonoBehaviour
{
    [SerializeField] Health healthScript;
    [SerializeField] NetworkController networkController;

    public void HittedPlayer()
    {
        // Only objects with a NetworkController assigned report hits, sending that controller's id
        // to the server.
        if(networkController != null)
        {
            Debug.Log("Calling Shoot player");
            PlayerManager.instance.ShotPlayer(networkController.id);
        }
    }

    public void SetHealth(float value)
    {
        healthScript.InterpretHealth(value);
    }
}
