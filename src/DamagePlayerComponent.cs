/*
 * Plain ECS data component holding an integer amount of player damage.
 */
using Unity.Entities;

public struct DamagePlayerComponent : IComponentData
{
    public int Value;
}
