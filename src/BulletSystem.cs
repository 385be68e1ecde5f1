/*
 * Advances every entity that has a bullet, a position and a rotation once per game update; nothing
 * here turns, slows or removes a bullet.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;

/// <summary>
/// Moves each bullet along its rotation's forward at its velocity in units per second.
/// </summary>
public class BulletSystem : GameSystem
{
    protected override void OnGameUpdate()
    {
        EntityQuery query = EntityManager.CreateEntityQuery(typeof(BulletComponent), typeof(Translation), typeof(Rotation));
        NativeArray<Entity> bullets = query.ToEntityArray(Allocator.Temp);

        for (int i = 0; i < bullets.Length; i++)
        {
            Vector3 forward = (Quaternion)EntityManager.GetComponentData<Rotation>(bullets[i]).Value * Vector3.forward;
            float velocity = EntityManager.GetComponentData<BulletComponent>(bullets[i]).velocity;
            Translation translation = EntityManager.GetComponentData<Translation>(bullets[i]);
            // A speed of 20 and a 0.02 second step move the bullet 0.4 along its forward; only
            // Translation is written back.
            translation.Value = (Vector3)translation.Value + forward * velocity * Time.deltaTime;
            EntityManager.SetComponentData(bullets[i], translation);
        }

        bullets.Dispose();
    }
}
