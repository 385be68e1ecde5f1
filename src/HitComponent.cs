/*
 * ECS component storing an integer damage amount for a hit.
 */
using Unity.Entities;

public struct HitComponent : IComponentData
{
    public int Damage;
}
