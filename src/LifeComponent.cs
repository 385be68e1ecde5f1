/*
 * ECS component with current life and a decay factor, authorable in the editor.
 */
using Unity.Entities;

[GenerateAuthoringComponent]
public struct LifeComponent : IComponentData
{
    public float Life;//当前生命值(->0)
    public float Decay;//生命衰退系数[decay,1]
}
