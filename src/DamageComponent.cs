/*
 * ECS component carrying an integer damage value, authorable from the editor.
 */
using Unity.Entities;

[GenerateAuthoringComponent]
public struct DamageComponent : IComponentData
{
    public int Value;
}
