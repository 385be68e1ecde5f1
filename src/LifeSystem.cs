/*
 * Each game update takes an entity's recorded hits and its per-second decay off its life, then
 * either writes the new life back or destroys the entity.
 */
using Unity.Collections;
using Unity.Entities;

/// <summary>
/// Takes the recorded hits and Decay per second off Life; an entity at 0 is destroyed, and a dead
/// boid counts as a kill.
/// </summary>
public class LifeSystem : GameSystem
{
    protected override void OnGameUpdate()
    {
        NativeArray<Entity> entities = EntityManager.CreateEntityQuery(typeof(LifeComponent)).ToEntityArray(Allocator.Temp);

        for (int i = 0; i < entities.Length; i++)
        {
            LifeComponent life = EntityManager.GetComponentData<LifeComponent>(entities[i]);
            if (EntityManager.HasComponent<Hit>(entities[i]))
            {
                DynamicBuffer<Hit> hits = EntityManager.GetBuffer<Hit>(entities[i]);
                for (int j = 0; j < hits.Length; j++)
                    life.Life -= hits[j].Value;
                // Clearing makes each recorded hit count only once.
                hits.Clear();
            }
            life.Life -= life.Decay * UnityEngine.Time.deltaTime;

            // Life of exactly 0 counts as dead: an entity with 10 life hit once for 10 is
            // destroyed.
            if (life.Life > 0)
            {
                EntityManager.SetComponentData(entities[i], life);
                continue;
            }
            if (EntityManager.HasComponent<BoidComponent>(entities[i]))
            {
                // The kill count is read into a local, incremented and stored back at index 0 of
                // GameManager.gameState.
                GameStateComponent state = GameManager.gameState[0];
                state.Kills++;
                GameManager.gameState[0] = state;
            }
            // The entity list was taken before the loop, so destroying here doesn't change which
            // entities the loop visits.
            EntityManager.DestroyEntity(entities[i]);
        }

        entities.Dispose();
    }
}
