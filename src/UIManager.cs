/*
 * Holds the in-game UI: the health bar, the player list text and the get-ready screen, reached by
 * other scripts through the static instance.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    public static UIManager instance;

    [SerializeField] private TextMeshProUGUI playersText;
    [SerializeField] private Image healthBar;
    [SerializeField] private GameObject getReadyScreen;

    private void Awake()
    {
        instance = this;
    }

    public void SetHealthBar(float health)
    {
        // Expects health on a 0 to 100 scale; 75 fills three quarters of the bar.
        healthBar.fillAmount = health / 100;
    }

    public void TurnOffGetReady()
    {
        getReadyScreen.SetActive(false);
    }

    public void UpdatePlayerList(NetPlayer[] players)
    {
        // Rebuilds the text on each call, listing occupied slots in index order and skipping empty
        // ones.
        playersText.text = "In World Players:";
        foreach (NetPlayer player in players)
        {
            if (player != null)
                playersText.text += "\n" + player.nickName;
        }
    }
}
