/*
 * ECS component holding a single float cooldown value for player damage.
 */
using Unity.Entities;

public struct DamagePlayerCooldown : IComponentData
{
    public float Value;
}
