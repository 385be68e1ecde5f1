/*
 * Applies player damage from ECS entities, marks the player dead when health reaches zero and
 * sizes a health bar from the remaining health. Each frame it finds every entity with
 * DamagePlayerComponent, subtracts its value, then swaps that component for a DamagePlayerCooldown
 * of 2. OnGUI resizes the bar only when health differs from the last value drawn.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Collections;

public class PlayerHealth : MonoBehaviour
{
    public int maxHealth = 100;
    public Transform healthBar;
    public int health;
    int lastHealth;
    public bool isDead = false;

    EntityManager entityManager;

    // Start is called before the first frame update
    void Start()
    {
        health = maxHealth;
        lastHealth = health;
        entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;

        // Bar width is (Screen.width − 90) / maxHealth × health; at width 1090 and health 50 that
        // is 1000 / 100 × 50 = 500 pixels.
        healthBar.GetComponent<RectTransform>().sizeDelta = new Vector2((Screen.width - 90f)/ maxHealth * health, 8f);
    }

    // Update is called once per frame
    void Update()
    {
        // After death, damage entities are left unprocessed.
        if (isDead)
            return;

        EntityQuery damageQuery = entityManager.CreateEntityQuery(typeof(DamagePlayerComponent));
        NativeArray<DamagePlayerComponent> damageComponent = damageQuery.ToComponentDataArray<DamagePlayerComponent>(Allocator.Temp);
        // Entities and component values are copied into matching arrays first, so the structural
        // changes in the loop leave the indexes aligned.
        NativeArray<Entity> entities = damageQuery.ToEntityArray(Allocator.Temp);

        for (int i = 0; i < damageComponent.Length; i++)
        {
            health -= damageComponent[i].Value;
            entityManager.RemoveComponent<DamagePlayerComponent>(entities[i]);
            // Swapping the components means the same entity cannot damage the player again until
            // the cooldown component is handled.
            entityManager.AddComponent<DamagePlayerCooldown>(entities[i]);
            entityManager.SetComponentData(entities[i], new DamagePlayerCooldown {
                Value = 2
            });
        }

        // Temp allocations are released within the same frame they were made.
        damageComponent.Dispose();
        entities.Dispose();

        if (health <= 0)
        {
            health = 0;
            isDead = true;
            Debug.Log("Player is Dead");
        }
    }

    void OnGUI()
    {
        // Health changes made in Update are drawn here on the next GUI pass.
        if (lastHealth != health)
        {
            healthBar.GetComponent<RectTransform>().sizeDelta = new Vector2((Screen.width - 90f)/ maxHealth * health, 8f);
            lastHealth = health;
        }

    }
}
