/*
 * Plain struct pairing a 2D position and velocity with their entity.
 */
using Unity.Mathematics;
using Unity.Entities;

public struct QuadElement {
    public float2 pos; 
    public float2 vel; 
    public Entity entity;
}
