/*
 * Destroys a projectile when it hits anything or when its lifetime runs out, and reports hits on
 * objects tagged Player through their DamageResolver.
 */
using UnityEngine;

public class BulletScript : MonoBehaviour
{

    [SerializeField] private float lifeTime;
    /// <summary>
    /// Seconds since this bullet started updating, compared against lifeTime each frame.
    /// </summary>
    private float time;


    void OnCollisionEnter(Collision collision)
    {
        if(collision.gameObject.tag == "Player")
        {
            Debug.Log("Hit player");
            // Returning here also skips the Destroy below, so while the local player is dead a
            // bullet that hits a player keeps flying until its lifetime ends.
            if (NetworkManager.instance.isDead)
                return;
            collision.gameObject.GetComponent<DamageResolver>().HittedPlayer();
        }
        Destroy(gameObject);
    }

    void Update()
    {
        time += Time.deltaTime;
        if (time > lifeTime)
            Destroy(gameObject);
    }
}
