/*
 * Plain struct of two Unity Vector2 fields, a position and a velocity.
 */
using UnityEngine;

public struct GPUBoid {
    public Vector2 pos;
    public Vector2 vel;
}
