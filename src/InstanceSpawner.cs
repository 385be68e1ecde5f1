/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using Unity.Rendering;
using Unity.Burst;
using Unity.Jobs;
using Unity.Collections;
using UnityEngine;

using Random = Unity.Mathematics.Random;

public class InstanceSpawner : MonoBehaviour
{



}
