using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns demonCount demons in the 100 by 100 area and keeps the live list that each Boid flocks
/// on.
/// </summary>
public class DemonManager : MonoBehaviour
{
    public GameObject demon;
    public int demonCount = 20;
    public List<Boid> boids = new List<Boid>();

    void Start()
    {
        for (int i = 0; i < demonCount; ++i)
        {
            Vector3 pos = new Vector3(Random.Range(-50.0f, 50.0f), 0, Random.Range(-50.0f, 50.0f));
            boids.Add(Instantiate(demon, pos, Quaternion.identity).GetComponent<Boid>());
        }
    }

    void Update()
    {
        // A destroyed demon compares equal to null.
        boids.RemoveAll(boid => boid == null);
    }
}
