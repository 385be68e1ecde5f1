/*
 * Creates boidCount boid entities in the default ECS world at startup. Each gets a random 2D move
 * vector, a fixed life, a random position on a 490-unit square, a random yaw, unit scale, and the
 * serialized mesh and material for rendering. All entities are created in one batch into a
 * persistent NativeArray, which OnDestroy releases. Every boid also gets an empty Hit buffer.
 */
using Unity.Entities;
using Unity.Collections;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Rendering;
using UnityEngine;

public class BoidManager : MonoBehaviour
{
    private EntityManager entityManager;
    private NativeArray<Entity> boids;
    public int boidCount = 100;
    [SerializeField] public GameObject boidPrefab;
    [SerializeField] private Mesh boidMesh;
    [SerializeField] private Material boidMaterial;
    
    private MaterialPropertyBlock props;

    void Start()
    {
        float3 localScale = new float3(1.0f, 1.0f, 1.0f);
        entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
        
        GameObjectConversionSettings settings = GameObjectConversionSettings.FromWorld(World.DefaultGameObjectInjectionWorld, null);
        Entity prefabEntity = GameObjectConversionUtility.ConvertGameObjectHierarchy(boidPrefab, settings); 
    
        MaterialPropertyBlock properties = new MaterialPropertyBlock();

        EntityArchetype boidArchetype = entityManager.CreateArchetype(
            typeof(BoidComponent),
            typeof(LifeComponent),
            typeof(Translation),
            typeof(Rotation),
            typeof(NonUniformScale),
            typeof(RenderMesh),
            typeof(RenderBounds),
            typeof(LocalToWorld)
        );

        // A persistent allocation outlives the frame and must be disposed explicitly, which
        // OnDestroy does.
        boids = new NativeArray<Entity>(boidCount, Allocator.Persistent);
        // The batch overload fills the array with boidCount new entities of this archetype.
        entityManager.CreateEntity(boidArchetype, boids);

        for (int i = 0; i < boidCount; ++i)
        {
            Entity boid = boids[i];

            entityManager.SetComponentData(boid, new BoidComponent
            {
                moveVector = new float2(UnityEngine.Random.Range(-6.0f, 6.0f),UnityEngine.Random.Range(-6.0f, 6.0f)),
            });

            entityManager.SetComponentData(boid, new LifeComponent
            {
                Life = 100.0f,
                Decay = 0.0f,
            });
    
            entityManager.SetComponentData(boid, new Translation
            {
                Value = new float3(UnityEngine.Random.Range(-245f, 245f), 0.0f, UnityEngine.Random.Range(-245f, 245f))
            });
            entityManager.SetComponentData(boid, new Rotation
            {
                Value = quaternion.Euler(math.radians(0), math.radians(UnityEngine.Random.Range(0.0f,359.0f)), 0.0f)
            });
            entityManager.SetComponentData(boid, new NonUniformScale
            {
                Value = localScale
            });
            // Every boid gets the same bounds, taken from the shared mesh.
            entityManager.SetComponentData<RenderBounds>(boid, new RenderBounds { Value = boidMesh.bounds.ToAABB() });
            entityManager.SetSharedComponentData(boid, new RenderMesh
            {
                mesh = boidMesh,
                material = boidMaterial,
                subMesh = 0,
                castShadows = UnityEngine.Rendering.ShadowCastingMode.On,
                receiveShadows = true
            });
     
            entityManager.AddBuffer<Hit>(boid);
        }
    }

    public void OnDestroy()
    {
        // Releases the native memory allocated in Start.
        boids.Dispose();
    }
}
