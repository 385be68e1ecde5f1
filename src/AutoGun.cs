/*
 * Spawns bullet entities into the default ECS world while the Fire1 button is held, with a
 * cooldown between shots. Update does nothing while the GameManager reports game over or pause;
 * otherwise it calls Fire. Fire builds a new entity with speed, damage, lifetime, transform and
 * render components, places it at the spawn socket and turns it to the player's rotation. It also
 * gives the entity an empty HitEntity buffer, and what happens to the entity after that is up to
 * the systems that read these components.
 */
using UnityEngine;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Rendering;

public class AutoGun : MonoBehaviour
{

    /// <summary>
    /// Time.time after which the next shot may fire; starting at zero lets the first press fire
    /// almost at once.
    /// </summary>
    private float nextFire = 0.0f;
    /// <summary>
    /// Seconds between shots; at 0.1, holding the button fires at most about ten bullets a second.
    /// </summary>
    public float fireRate = 0.1f;

    public Transform bulletSpawnSocket;
    public Transform playerTransform;

    public Rigidbody projectile;
    private EntityManager entityManager;
    private EntityArchetype boidArchetype;
    public Mesh bulletMesh;
    public Material bulletMaterial;

    // Start is called before the first frame update
    void Start()
    {
        // Start must run before any Update call reaches Fire, because Fire uses this manager.
        entityManager = World.DefaultGameObjectInjectionWorld.EntityManager;
    }

    // Update is called once per frame
    void Update()
    {
        if (GameManager.instance.isGameOver || GameManager.instance.isPaused)
        {
            return;
        }
        // The comparison is strict. With nextFire 2.0 and fireRate 0.1, a press at exactly 2.0
        // waits, and the first shot after 2.0 moves nextFire to that time plus 0.1.
        if (Input.GetButton("Fire1") && Time.time > nextFire)
        {
            Fire();
            nextFire = Time.time + fireRate;
        }

    }

    private void Fire()
    {
        // The archetype is requested again on every shot, always with the same component set.
        EntityArchetype bulletArchetype = entityManager.CreateArchetype(
            typeof(BulletComponent),
            typeof(DamageComponent),
            typeof(LifeComponent),
            typeof(Translation),
            typeof(Rotation),
            typeof(NonUniformScale),
            typeof(RenderMesh),
            typeof(RenderBounds),
            typeof(LocalToWorld)
        );

        Entity bullet = entityManager.CreateEntity(bulletArchetype);

        entityManager.SetComponentData(bullet, new BulletComponent
        {
            velocity = 25f
        });

        entityManager.SetComponentData(bullet, new LifeComponent
        {
            Life = 4f,
            Decay = 2f
        });

        entityManager.SetComponentData(bullet, new DamageComponent
        {
            Value = 50
        });

        entityManager.SetComponentData(bullet, new Translation
        {
            Value = bulletSpawnSocket.position
        });

        entityManager.SetComponentData(bullet, new Rotation
        {
            Value = playerTransform.rotation
        });

        // The bullet is thin on x and y and long on local z, so it stretches along the direction
        // its Rotation faces.
        entityManager.SetComponentData(bullet, new NonUniformScale
        {
            Value = new float3(0.03f, 0.03f, 0.15f)
        });

        // The render bounds are the mesh's own bounds, converted to the Unity.Mathematics AABB
        // type.
        entityManager.SetComponentData<RenderBounds>(bullet, new RenderBounds { Value = bulletMesh.bounds.ToAABB() });
        entityManager.SetSharedComponentData(bullet, new RenderMesh
        {
            mesh = bulletMesh,
            material = bulletMaterial,
            subMesh = 0,
            castShadows = UnityEngine.Rendering.ShadowCastingMode.On,
            receiveShadows = true
        });

        entityManager.AddBuffer<HitEntity>(bullet);
    }
}
