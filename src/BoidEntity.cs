using UnityEngine;

/// <summary>
/// One simulated boid of BoidsController; a class, so the list and the quadtree share it.
/// </summary>
public class BoidEntity
{
    public Vector2 position;
    public Vector2 velocity;

    public BoidEntity(Vector2 _position, Vector2 _velocity)
    {
        position = _position;
        velocity = _velocity;
    }
}
