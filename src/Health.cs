/*
 * Tracks integer health for an object, clamps it to maxHealth each frame and runs death handling
 * once health drops below 1. Objects tagged Player are kept on death, confine the cursor and drive
 * a health bar, while any other object is destroyed. Collisions with an object carrying a
 * Projectile apply that projectile's damage amount and type.
 */
using UnityEngine;

public class Health : MonoBehaviour
{
    public int maxHealth = 100;
    public int health = 100;
    private bool isDead = false;

    public bool IsDead { get { return isDead; }}

    private Transform healthBarTransform;

    void Start()
    {
        if (this.gameObject.tag == "Player")
        {
            // The bar is located by GameObject name, so it must exist in the scene when Start
            // runs.
            healthBarTransform = GameObject.Find("Vile_Full").transform;
        }
    }

    void Update() 
    {
        // Health is a public field and can be written above the maximum from outside.
        if (health > maxHealth)
            health = maxHealth;

        if (this.gameObject.tag == "Player")
        {
            UpdateHealthBar();
        }
    }
    
    public void TakeDamage(int amount, int type)
    {
        health -= amount;
        // Any result of 0 or below counts as death; health is then clamped to 0.
        if (health < 1) 
        {
            health = 0;
            Die();
        }
    }

    void Die() 
    {
        isDead = true;
        if (this.gameObject.tag == "Player")
        {
            Cursor.lockState = CursorLockMode.Confined;
        }
        else 
        {
            Destroy(this.gameObject);
        }
    }

    void UpdateHealthBar()
    {
        if (this.gameObject.tag == "Player")
        {
            // Moves 5% of the way toward health/10 each frame; with health 50 and scale 10 the
            // scale becomes 9.75.
            float newSize = Mathf.Lerp(healthBarTransform.localScale.x, health / 10f, 0.05f);
            healthBarTransform.localScale = new Vector3(newSize, 1.0f, 1.0f);
        }
    }

    void OnCollisionEnter(Collision col) {
        if (this.gameObject.name != "Player") 
        {
            if (col.gameObject.GetComponent<Projectile>() != null)
            {
                TakeDamage(col.gameObject.GetComponent<Projectile>().damageAmount, col.gameObject.GetComponent<Projectile>().damageType);
            }
        }
    }
}
