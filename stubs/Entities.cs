// Stand-in for Unity's ECS packages (Unity.Entities, Unity.Collections, Unity.Transforms,
// Unity.Rendering, Unity.Mathematics): not Unity's code. A plain entity store: worlds, systems,
// entities with component data, shared data and buffers, and queries.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace Unity.Entities
{
    public interface IComponentData { }
    public interface ISharedComponentData { }
    public interface IBufferElementData { }

    public sealed class GenerateAuthoringComponentAttribute : Attribute { }

    public sealed class InternalBufferCapacityAttribute : Attribute
    {
        public InternalBufferCapacityAttribute(int capacity) { }
    }

    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        /// <summary>
        /// Equality here compares only Index, unlike Unity's Entity, which also compares Version.
        /// </summary>
        public bool Equals(Entity other) => Index == other.Index;
        public override string ToString() => $"Entity({Index})";
    }

    public struct EntityArchetype
    {
        internal Type[] types;
    }

    public struct DynamicBuffer<T> where T : struct
    {
        readonly List<T> items;
        internal DynamicBuffer(List<T> items) { this.items = items; }
        public int Length => items.Count;
        public T this[int index] => items[index];
        public int Add(T item) { items.Add(item); return items.Count - 1; }
        public void Clear() { items.Clear(); }
    }

    public class EntityManager
    {
        readonly SortedDictionary<int, Dictionary<Type, object>> entities = new SortedDictionary<int, Dictionary<Type, object>>();
        int nextIndex = 1;

        public EntityArchetype CreateArchetype(params Type[] types) => new EntityArchetype { types = types };
        public Entity CreateEntity(EntityArchetype archetype) => CreateEntity(archetype.types);

        public void CreateEntity(EntityArchetype archetype, NativeArray<Entity> entityArray)
        {
            for (int i = 0; i < entityArray.Length; i++) entityArray[i] = CreateEntity(archetype);
        }

        public Entity CreateEntity(params Type[] types)
        {
            var entity = new Entity { Index = nextIndex++ };
            // A buffer element type given here gets a default struct instead of a buffer, so
            // GetBuffer on it fails a cast; Unity creates an empty buffer for it. In this stub a
            // buffer must come from AddBuffer.
            entities[entity.Index] = types.ToDictionary(t => t, Activator.CreateInstance);
            return entity;
        }

        public bool Exists(Entity entity) => entities.ContainsKey(entity.Index);
        public bool HasComponent<T>(Entity entity) => entities[entity.Index].ContainsKey(typeof(T));
        public void DestroyEntity(Entity entity) { entities.Remove(entity.Index); }
        public T GetComponentData<T>(Entity entity) where T : struct, IComponentData => (T)entities[entity.Index][typeof(T)];
        public void SetComponentData<T>(Entity entity, T data) where T : struct, IComponentData { Set(entity, data); }
        public void SetSharedComponentData<T>(Entity entity, T data) where T : struct, ISharedComponentData { Set(entity, data); }
        public void AddComponent<T>(Entity entity) where T : struct { entities[entity.Index].TryAdd(typeof(T), new T()); }
        public void RemoveComponent<T>(Entity entity) { entities[entity.Index].Remove(typeof(T)); }

        void Set<T>(Entity entity, T data)
        {
            Dictionary<Type, object> components = entities[entity.Index];
            if (!components.ContainsKey(typeof(T)))
                throw new ArgumentException($"{entity} has no {typeof(T).Name}");
            components[typeof(T)] = data;
        }

        public DynamicBuffer<T> AddBuffer<T>(Entity entity) where T : struct, IBufferElementData
        {
            var items = new List<T>();
            entities[entity.Index][typeof(T)] = items;
            return new DynamicBuffer<T>(items);
        }

        public DynamicBuffer<T> GetBuffer<T>(Entity entity) where T : struct, IBufferElementData =>
            new DynamicBuffer<T>((List<T>)entities[entity.Index][typeof(T)]);

        public EntityQuery CreateEntityQuery(params Type[] types) => new EntityQuery(this, types);

        internal IEnumerable<KeyValuePair<int, Dictionary<Type, object>>> Matching(Type[] types) =>
            entities.Where(e => types.All(e.Value.ContainsKey)).ToList();
    }

    public class EntityQuery
    {
        readonly EntityManager manager;
        readonly Type[] types;
        internal EntityQuery(EntityManager manager, Type[] types) { this.manager = manager; this.types = types; }

        public NativeArray<Entity> ToEntityArray(Allocator allocator) =>
            new NativeArray<Entity>(manager.Matching(types).Select(e => new Entity { Index = e.Key }).ToArray());

        public NativeArray<T> ToComponentDataArray<T>(Allocator allocator) where T : struct, IComponentData =>
            new NativeArray<T>(manager.Matching(types).Select(e => (T)e.Value[typeof(T)]).ToArray());
    }

    public class World
    {
        public static World DefaultGameObjectInjectionWorld { get; set; }
        public EntityManager EntityManager { get; } = new EntityManager();
        internal readonly List<ComponentSystem> systems = new List<ComponentSystem>();

        public World(string name) { }

        public void Update()
        {
            foreach (ComponentSystem system in systems) system.Update();
        }

        public static void DisposeAllWorlds()
        {
            // Only the default-world reference is cleared, while Unity's DisposeAllWorlds disposes
            // every world.
            DefaultGameObjectInjectionWorld = null;
        }
    }

    public abstract class ComponentSystem
    {
        public World World { get; internal set; }
        public EntityManager EntityManager => World.EntityManager;
        protected abstract void OnUpdate();
        /// <summary>
        /// OnUpdate always runs here, whereas Unity's ComponentSystem skips the update when it has
        /// queries and none of them matches.
        /// </summary>
        public void Update() { OnUpdate(); }
    }

    public static class DefaultWorldInitialization
    {
        /// <summary>A new default world with every ComponentSystem of the loaded assemblies, ordered by name.</summary>
        public static World Initialize(string defaultWorldName, bool editorWorld)
        {
            var world = new World(defaultWorldName);
            string self = typeof(World).Assembly.GetName().Name;
            // Unity orders systems by their groups and ordering attributes rather than by name,
            // and adds the world to the player loop. Here systems run only when World.Update is
            // called.
            IEnumerable<Type> systems = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == self))
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsSubclassOf(typeof(ComponentSystem)) && !t.IsAbstract)
                .OrderBy(t => t.FullName);
            foreach (Type t in systems)
            {
                var system = (ComponentSystem)Activator.CreateInstance(t);
                system.World = world;
                world.systems.Add(system);
            }
            World.DefaultGameObjectInjectionWorld = world;
            return world;
        }
    }

    public class GameObjectConversionSettings
    {
        internal World world;
        public static GameObjectConversionSettings FromWorld(World world, object blobAssetStore) => new GameObjectConversionSettings { world = world };
    }

    public static class GameObjectConversionUtility
    {
        /// <summary>Makes an entity from the object's transform.</summary>
        public static Entity ConvertGameObjectHierarchy(GameObject root, GameObjectConversionSettings settings)
        {
            EntityManager manager = settings.world.EntityManager;
            // Only the root's position and rotation become components, whereas Unity's conversion
            // also turns the children and authoring components into entity data.
            Entity entity = manager.CreateEntity(typeof(Transforms.Translation), typeof(Transforms.Rotation), typeof(Transforms.LocalToWorld));
            manager.SetComponentData(entity, new Transforms.Translation { Value = root.transform.position });
            manager.SetComponentData(entity, new Transforms.Rotation { Value = root.transform.rotation });
            return entity;
        }
    }
}

namespace Unity.Collections
{
    public enum Allocator { Temp, Persistent }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        T[] items;
        public NativeArray(int length, Allocator allocator) { items = new T[length]; }
        internal NativeArray(T[] items) { this.items = items; }
        public bool IsCreated => items != null;
        public int Length => items.Length;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void Dispose() { items = null; }
    }
}

namespace Unity.Mathematics
{
    public struct float2
    {
        public float x, y;
        public float2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector2(float2 v) => new Vector2(v.x, v.y);
        public static implicit operator float2(Vector2 v) => new float2(v.x, v.y);
    }

    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
    }

    public struct quaternion
    {
        public Quaternion value;
        /// <summary>Radians; turns about z, then x, then y.</summary>
        public static quaternion Euler(float x, float y, float z) => Quaternion.Euler(x * Mathf.Rad2Deg, y * Mathf.Rad2Deg, z * Mathf.Rad2Deg);
        public static implicit operator Quaternion(quaternion q) => q.value;
        public static implicit operator quaternion(Quaternion q) => new quaternion { value = q };
    }

    public static class math
    {
        public static float radians(float degrees) => degrees * Mathf.Deg2Rad;
    }

    public struct AABB
    {
        public float3 Center, Extents;
    }

    /// <summary>Only named by a using alias.</summary>
    public struct Random { }
}

namespace Unity.Transforms
{
    public struct Translation : Entities.IComponentData { public float3 Value; }
    public struct Rotation : Entities.IComponentData { public quaternion Value; }
    public struct NonUniformScale : Entities.IComponentData { public float3 Value; }
    public struct LocalToWorld : Entities.IComponentData { }
}

namespace Unity.Rendering
{
    public struct RenderMesh : Entities.ISharedComponentData
    {
        public Mesh mesh;
        public Material material;
        public int subMesh;
        public UnityEngine.Rendering.ShadowCastingMode castShadows;
        public bool receiveShadows;
    }

    public struct RenderBounds : Entities.IComponentData { public AABB Value; }

    public static class AABBExtensions
    {
        public static AABB ToAABB(this Bounds bounds) => new AABB { Center = bounds.center, Extents = bounds.extents };
    }
}

namespace Unity.Burst
{
    /// <summary>Only named in a using line.</summary>
    internal static class Placeholder { }
}

namespace Unity.Jobs
{
    /// <summary>Only named in a using line.</summary>
    internal static class Placeholder { }
}
