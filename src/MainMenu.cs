/*
 * Copies the menu's address, port and nickname fields into the static ConnectionInfo and loads
 * scene 1, where NetworkManager reads them.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{
    [SerializeField] TMP_InputField ip;
    [SerializeField] TMP_InputField port;
    [SerializeField] TMP_InputField nickname;

    public void OnConnectedPressed()
    {
        ConnectionInfo.IP = ip.text;
        // The port is kept as text; NetworkManager.Awake parses it and falls back to its own
        // defaults if parsing fails.
        ConnectionInfo.Port = port.text;
        ConnectionInfo.nickname = nickname.text;

        SceneManager.LoadScene(1);
    }
}
