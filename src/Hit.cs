/*
 * Dynamic buffer element wrapping one integer, stored inline up to the declared capacity.
 */
using Unity.Entities;

[InternalBufferCapacity(4)] //更改容量，使其更大或者等于4，会自动分配堆空间，并且增加代码高昂
public struct Hit : IBufferElementData
{
    public int Value;
}
