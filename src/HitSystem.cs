/*
 * Pairs every bullet with every boid each game update, comparing x and z only, so height never
 * prevents a hit. Hits are recorded here but not applied: LifeSystem later takes the boid's Hit
 * entries off its life. Bullets are not removed, so one bullet may strike several boids.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

/// <summary>
/// A bullet within hitRadius of a boid on x and z hits it once: the boid goes into the bullet's
/// HitEntity buffer and the bullet's damage into the boid's Hit buffer.
/// </summary>
public class HitSystem : GameSystem
{
    public float hitRadius = 1.0f;

    protected override void OnGameUpdate()
    {
        NativeArray<Entity> bullets = EntityManager.CreateEntityQuery(typeof(HitEntity), typeof(DamageComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);
        NativeArray<Entity> boids = EntityManager.CreateEntityQuery(typeof(Hit), typeof(BoidComponent), typeof(Translation)).ToEntityArray(Allocator.Temp);

        for (int i = 0; i < bullets.Length; i++)
        {
            Vector3 bulletPos = EntityManager.GetComponentData<Translation>(bullets[i]).Value;
            int damage = EntityManager.GetComponentData<DamageComponent>(bullets[i]).Value;
            DynamicBuffer<HitEntity> struck = EntityManager.GetBuffer<HitEntity>(bullets[i]);

            for (int j = 0; j < boids.Length; j++)
            {
                Vector3 boidPos = EntityManager.GetComponentData<Translation>(boids[j]).Value;
                // A distance exactly equal to hitRadius still hits. The bullet's HitEntity buffer
                // keeps its entries across updates, so a bullet lingering near a boid hits it only
                // once.
                if (new Vector2(bulletPos.x - boidPos.x, bulletPos.z - boidPos.z).magnitude > hitRadius || Contains(struck, boids[j]))
                    continue;

                struck.Add(new HitEntity { entity = boids[j] });
                // The boid's buffer is looked up for each hit, so two bullets striking it in one
                // update add two entries.
                EntityManager.GetBuffer<Hit>(boids[j]).Add(new Hit { Value = damage });
            }
        }

        bullets.Dispose();
        boids.Dispose();
    }

    static bool Contains(DynamicBuffer<HitEntity> struck, Entity boid)
    {
        for (int i = 0; i < struck.Length; i++)
        {
            if (struck[i].entity.Equals(boid))
                return true;
        }
        return false;
    }
}
