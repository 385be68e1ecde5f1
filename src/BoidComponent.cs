/*
 * ECS component holding a boid's two-dimensional movement vector, with a generated authoring
 * component.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Rendering;

[GenerateAuthoringComponent]
public struct BoidComponent : IComponentData
{
    public float2 moveVector;
}
