/*
 * Dynamic buffer element wrapping one entity reference, stored inline up to eight.
 */
using Unity.Entities;

[InternalBufferCapacity(8)] //更改容量，使其更大或者等于8，会自动分配堆空间，并且增加代码高昂
public struct HitEntity : IBufferElementData
{
    public Entity entity;
}
