/*
 * Steers every boid toward the player on the ground plane each game update, then counts down
 * attack cooldowns in a second pass. Steering is capped twice through Limit: the change per update
 * by maxForce, and the speed by maxSpeed. The system adds DamagePlayerComponent but never adds
 * DamagePlayerCooldown. It only counts that cooldown down and removes it, and a boid carrying
 * either component is not marked again.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;

/// <summary>
/// Boids seek the player on x and z, moving and facing along their moveVector; one within
/// attackRange that is not cooling down is marked to damage the player, and cooldowns count down.
/// </summary>
public class BoidSystem : GameSystem
{
    public float maxSpeed = 6.0f;
    public float maxForce = 0.5f;
    public float attackRange = 1.5f;
    public int damage = 10;

    protected override void OnGameUpdate()
    {
        // A scene with no object named Player makes the next line throw NullReferenceException.
        GameObject player = GameObject.Find("Player");
        Vector2 target = new Vector2(player.transform.position.x, player.transform.position.z);

        NativeArray<Entity> boids = EntityManager.CreateEntityQuery(typeof(BoidComponent), typeof(Translation), typeof(Rotation)).ToEntityArray(Allocator.Temp);
        for (int i = 0; i < boids.Length; i++)
        {
            BoidComponent boid = EntityManager.GetComponentData<BoidComponent>(boids[i]);
            Translation translation = EntityManager.GetComponentData<Translation>(boids[i]);
            Vector2 pos = new Vector2(translation.Value.x, translation.Value.z);

            // Worked case: a boid at (0, 0) standing still, with the player at (10, 0). The
            // desired velocity is (6, 0), the steer (6, 0) is cut to (0.5, 0), so the move is
            // (0.5, 0). Speed grows by at most 0.5 per update until it reaches 6.
            Vector2 steer = Limit((target - pos).normalized * maxSpeed - boid.moveVector, maxForce);
            Vector2 move = Limit((Vector2)boid.moveVector + steer, maxSpeed);
            boid.moveVector = move;
            pos += move * Time.deltaTime;
            translation.Value = new float3(pos.x, translation.Value.y, pos.y);

            EntityManager.SetComponentData(boids[i], boid);
            EntityManager.SetComponentData(boids[i], translation);
            // A zero move leaves Rotation as it was, so a boid that stops keeps its last facing.
            if (move != Vector2.zero)
                EntityManager.SetComponentData(boids[i], new Rotation { Value = Quaternion.LookRotation(new Vector3(move.x, 0, move.y)) });

            if (Vector2.Distance(pos, target) < attackRange && !EntityManager.HasComponent<DamagePlayerComponent>(boids[i]) && !EntityManager.HasComponent<DamagePlayerCooldown>(boids[i]))
            {
                // AddComponent gives the default value, so the damage is set right after.
                EntityManager.AddComponent<DamagePlayerComponent>(boids[i]);
                EntityManager.SetComponentData(boids[i], new DamagePlayerComponent { Value = damage });
            }
        }
        boids.Dispose();

        EntityQuery cooldownQuery = EntityManager.CreateEntityQuery(typeof(DamagePlayerCooldown));
        NativeArray<Entity> cooling = cooldownQuery.ToEntityArray(Allocator.Temp);
        for (int i = 0; i < cooling.Length; i++)
        {
            DamagePlayerCooldown cooldown = EntityManager.GetComponentData<DamagePlayerCooldown>(cooling[i]);
            cooldown.Value -= Time.deltaTime;
            // A cooldown of 0.05 with a 0.02 step lasts three updates: 0.03, 0.01, then -0.01,
            // when the component is removed.
            if (cooldown.Value <= 0)
                EntityManager.RemoveComponent<DamagePlayerCooldown>(cooling[i]);
            else
                EntityManager.SetComponentData(cooling[i], cooldown);
        }
        cooling.Dispose();
    }

    static Vector2 Limit(Vector2 vector, float max)
    {
        // Keeps the direction and cuts the length to max: (3, 4) with max 2 becomes (1.2, 1.6),
        // while shorter vectors pass unchanged.
        return (vector.sqrMagnitude > max * max) ? vector.normalized * max : vector;
    }
}
