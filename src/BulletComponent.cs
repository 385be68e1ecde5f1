/*
 * ECS component storing a bullet's scalar velocity, with a generated authoring component.
 */
using Unity.Entities;

[GenerateAuthoringComponent]
public struct BulletComponent : IComponentData
{
    public float velocity;
}
