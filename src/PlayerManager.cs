/*
 * Keeps the four network player slots and routes server packets to them by id: it spawns and
 * removes remote-player objects, keeps the UI list current, passes health and position corrections
 * to the local player, and sends damage reports. EndGame disconnects and then loads scene 3 or 4.
 */
using MelroVik;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlayerManager : MonoBehaviour
{
    /// <summary>
    /// Server ids index this array directly, so only ids 0 to 3 are accepted.
    /// </summary>
    NetPlayer[] players = new NetPlayer[4];
    [SerializeField] PlayerController playerController;
    DamageResolver damageResolver;
    [SerializeField] GameObject networkedPlayer;
    public static PlayerManager instance;


    private void Awake()
    {
        instance = this;
        // playerController must be assigned in the inspector, because Awake reads it immediately.
        damageResolver = playerController.GetComponent<DamageResolver>();
    }

    private bool IsValidId(int id)
    {
        return id >= 0 && id < players.Length;
    }

    public void UpdatePrediction(SyncTransformPacket packet)
    {
        // Packets for unknown or empty slots are logged and dropped.
        if(IsValidId(packet.id) && players[packet.id] != null)
            players[packet.id].controller.Prediction(packet);
        else
            Debug.LogWarning("Player doesn't exist");
    }

    public void Shoot(ShootPacket packet)
    {
        if (IsValidId(packet.id) && players[packet.id] != null)
            players[packet.id].controller.Shoot(packet);
        else
            Debug.LogWarning("Player doesn't exist");
    }

    public void CreateNewPlayer(int index, string nickname ,Vector3 position)
    {
        if (!IsValidId(index))
        {
            Debug.LogWarning("Invalid player index: " + index);
            return;
        }
        // The prefab must carry a NetworkController, which is given the slot index as its id.
        GameObject gO = Instantiate(networkedPlayer);
        gO.transform.position = position;
        NetworkController controller = gO.GetComponent<NetworkController>();
        controller.id = index;
        players[index] = new NetPlayer(nickname, controller);
        UIManager.instance.UpdatePlayerList(players);
    }

    public void CorrectPlayer(Vector3 pos)
    {
        // Moves the local player directly, without interpolation.
        playerController.transform.position = pos;
        Debug.Log(pos);
    }

    public void DestroyPlayer(int id)
    {
        if (!IsValidId(id) || players[id] == null)
        {
            Debug.LogWarning("Player doesn't exist");
            return;
        }
        // Destroys the remote object before clearing its slot, then refreshes the UI list.
        Destroy(players[id].controller.gameObject);
        players[id] = null;
        UIManager.instance.UpdatePlayerList(players);
    }

    public void SetHealth(float value)
    {
        Debug.Log("Setting health to:" + value);
        damageResolver.SetHealth(value);
    }

    public void ShotPlayer(int id)
    {
        DamagePacket dp = new DamagePacket(id);
        // Sent with retry but not marked critical, so repeated failures are logged without
        // disconnecting.
        NetworkManager.instance.SendNetMessage(dp, true, false);
    }

    public void EndGame(bool value)
    {
        // The connection is closed before the scene changes.
        NetworkManager.instance.DisconnectPlayer();

        if (value)
        {
            SceneManager.LoadScene(3);
        }
        else
        {
            SceneManager.LoadScene(4);
        }
    }

}
