/*
 * Tracks the local player's health as set by the server, updating the health bar and flipping
 * NetworkManager.isDead on death and on revive.
 */
using UnityEngine;

public class Health : MonoBehaviour
{
    [SerializeField] private float health;
    [SerializeField] private float maxHealth;

    void Start()
    {
        health = maxHealth;
    }

    /// <summary>
    /// Repeating the current value does nothing; for example, going from 0 to 50 calls OnRevive and
    /// then sets the bar to 50. Each new value at or below zero calls OnDeath again, even when
    /// already dead.
    /// </summary>
    public void InterpretHealth(float health)
    {
        if (health == this.health)
            return;

        // revive
        if (this.health <= 0 && health > 0)
            OnRevive();

        this.health = health;
        // The clamp only affects the bar; the stored value may be negative or above maxHealth.
        UIManager.instance.SetHealthBar(Mathf.Clamp(this.health, 0, maxHealth));

        //death
        if (this.health <= 0)
            OnDeath();
    }

    public void OnDeath()
    {
        NetworkManager.instance.isDead = true;
        Debug.Log("Dead");
    }

    public void OnRevive()
    {
        NetworkManager.instance.isDead = false;
        Debug.Log("Revived");
    }
}
