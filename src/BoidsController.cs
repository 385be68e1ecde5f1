/*
 * Simulates a flock as plain 2D BoidEntity data and mirrors it onto instantiated scene objects.
 * Boids and BoidColliders are parallel lists, so index i must refer to the same boid in both, and
 * every removal takes the same index from both. Each Update rebuilds a QuadTree of all boids and
 * steers each boid by separation, cohesion and alignment over quad-tree neighbours, plus an
 * arrive-weighted seek toward the Player within 10 units. It then moves each boid and bounces it
 * off a ±50 square. FixedUpdate copies positions onto the transforms, with 2D y becoming world z,
 * and turns them; both loops drop entries whose scene object was destroyed.
 */
using UnityEngine;
using System.Diagnostics;
using System.Collections.Generic;
public class BoidsController : MonoBehaviour
{
    public float r = 4.0f;
    public float maxForce = 5.0f;
    public float maxSpeed = 10.0f;
    public float turnSpeed = 2.0f;
    /// <summary>
    /// Shared accumulator used for one boid at a time: forces for boid i are added and applied,
    /// then it is reset before boid i+1.
    /// </summary>
    Vector2 acceleration = Vector2.zero;
    /// <summary>
    /// The initial capacity of 2048 is how many boids Start creates.
    /// </summary>
    private List<BoidEntity> Boids = new List<BoidEntity>(2048);
    private List<Transform> BoidColliders = new List<Transform>(2048);
    public GameObject Player;
    public GameObject boid;
    public QuadTree qTree;


    //Start is called before the first frame update
    void Start()
    {
        qTree = new QuadTree(new Vector3(0, 0, 50));
        for (int i = 0; i < Boids.Capacity; ++i)
        {
            // These use the integer Random.Range overload, whose maximum is exclusive, so
            // positions are whole numbers in −50..49 and velocities in −4..3.
            Vector2 pos = new Vector2(Random.Range(-50, 50), Random.Range(-50, 50));
            Vector2 vel = new Vector2(Random.Range(-4, 4), Random.Range(-4, 4));
            GameObject birb = Instantiate(boid, new Vector3(pos.x, 0, pos.y), Quaternion.identity);
            birb.name = "Man_Rigged";
            BoidColliders.Add(birb.transform);
            Boids.Add(new BoidEntity(pos, vel));
        }
    }

    private void UpdateQuadTree()
    {
        // Rebuilt from every boid before the steering loop, so all of this frame's neighbour
        // queries use the tree built from start-of-frame positions.
        qTree = new QuadTree(new Vector3(0, 0, 50));
        for (int i = 0; i < Boids.Count; ++i)
        {
            qTree.Add(Boids[i]);
        }
    }

    // Update is called once per frame
    void Update()
    {
        Vector2 playerPos = new Vector2(Player.transform.position.x, Player.transform.position.z);
        UpdateQuadTree();

        for (int i = 0; i < Boids.Count; ++i)
        {
            // A destroyed scene object compares equal to null. Its entry is removed from both
            // lists and i steps back so that the entry shifted into this slot is not skipped.
            if (BoidColliders[i] == null)
            {
                BoidColliders.RemoveAt(i);
                Boids.RemoveAt(i);
                --i;
            }
            else
            {
                // Seek toward the player applies only within 10 units, scaled by Arrive and
                // divided by 2.5.
                if (Vector2.Distance(Boids[i].position, playerPos) < 10.0f)
                    applyForce(Seek(playerPos, i) * Arrive(playerPos, i) / 2.5f);
                applyForce(SeparationCohesionAlignment(i) / 2.0f);
                // Boids[i] is changed in place, which works because BoidEntity is a reference
                // type.
                Boids[i].velocity += acceleration;
                // The per-frame cap is maxSpeed × deltaTime; at 60 fps that is at most about 0.167
                // units per frame.
                Boids[i].velocity = Limit(Boids[i].velocity, maxSpeed * Time.deltaTime);


                Boids[i].position += Boids[i].velocity;

                // Past ±50, the coordinate is pulled 1% toward the origin and that velocity
                // component is reversed; for example, x 50.1 becomes 49.599.
                if (Boids[i].position.x > 50 || Boids[i].position.x < -50)
                {
                    Boids[i].position.x *= 0.99f;
                    Boids[i].velocity.x *= -1;
                }
                if (Boids[i].position.y > 50 || Boids[i].position.y < -50)
                {
                    Boids[i].position.y *= 0.99f;
                    Boids[i].velocity.y *= -1;
                }
                acceleration = Vector2.zero;
            }

        }
    }

    //Move in Physics loop
    private void FixedUpdate()
    {
        Vector2 playerPos = new Vector2(Player.transform.position.x, Player.transform.position.z);
        for (int i = 0; i < BoidColliders.Count; ++i)
        {
            if (BoidColliders[i] == null)
            {
                BoidColliders.RemoveAt(i);
                Boids.RemoveAt(i);
                --i;
            }
            else
            {
                // The 2D y maps to world z, with height fixed at 0.
                BoidColliders[i].position = new Vector3(Boids[i].position.x, 0, Boids[i].position.y);
                // Within 5 units the object turns to face the player; otherwise it faces its
                // velocity.
                if (Vector2.Distance(playerPos, Boids[i].position) < 5.0f)
                    BoidColliders[i].localRotation = RotateToMovement(playerPos - Boids[i].position, BoidColliders[i]);
                else
                    BoidColliders[i].localRotation = RotateToMovement(Boids[i].velocity, BoidColliders[i]);
            }

        }
    }

    //Apply a force to the vehicle
    void applyForce(Vector2 force)
    {
        acceleration += force;
    }

    


    //BASIC BEHAVIORS

    /*Seek: A vehicle that steers towards a target (Seek what you want)*/
    private Vector2 Seek(Vector2 t, int index)
    {
        Vector2 desired = t - Boids[index].position;
        desired.Normalize();
        desired *= maxSpeed;
        Vector2 steer = desired - Boids[index].velocity;
        steer = Limit(steer, maxForce);
        return steer;
    }

    /*Separation, Cohesion and Alignment combined over the quad tree neighbours*/
    private Vector2 SeparationCohesionAlignment(int index)
    {
        // Separation
        float desiredSeparation = 0.65f;
        Vector2 seperate = Vector2.zero;
        int s_count = 0;

        // Cohesion
        float desiredCohesion = 2.0f;
        Vector2 centroid = Vector2.zero;
        int c_count = 0;

        // Alignment
        Vector2 sum = Vector2.zero;


        // The query takes the boid's 2D position with 2.0 as the third component, and the
        // reference check below skips the boid itself in the results.
        List<BoidEntity> sepBoids = qTree.Query(new Vector3(Boids[index].position.x, Boids[index].position.y, 2.0f));
        for (int i = 0; i < sepBoids.Count; ++i)
        {
            if (sepBoids[i] != Boids[index])
            {
                float distance = Vector2.Distance(Boids[index].position, sepBoids[i].position);
                // Neighbours under 2 units feed the centroid and the heading sum; those under 0.65
                // units also push away.
                if ((distance < desiredCohesion))
                {
                    centroid += sepBoids[i].position;
                    sum += sepBoids[i].velocity;
                    ++c_count;
                }
                if ((distance < desiredSeparation))
                {
                    Vector2 diff;
       
                    // Coincident boids get a fixed tiny offset and a distance of 0.001, so their
                    // push is very large but finite rather than a division by zero.
                    if (distance == 0.0f)
                    {
                        diff = new Vector2(-0.001f, 0.001f);
                        distance = 0.001f;
                    }
                    else
                        diff = Boids[index].position - sepBoids[i].position;
                    // Dividing by the squared distance makes the push inversely proportional to
                    // distance: a neighbour at 0.5 units adds a vector of length 2, and one at
                    // 0.25 units adds length 4.
                    diff /= (distance * distance);
                    seperate += diff;
                    ++s_count;
                }

            }
        }

        if (s_count > 0)
            seperate /= s_count;

        //Separation + Alignment
        if (seperate.sqrMagnitude > 0)
        {
            seperate.Normalize();
            seperate *= maxSpeed;
            seperate -= Boids[index].velocity;
            seperate = Limit(seperate, maxForce);
            if (c_count > 0)
            {
                centroid /= c_count;
                // Dividing by c_count × 0.975 makes the average heading about 2.6% larger than a
                // true mean before it is capped at maxSpeed.
                sum /= c_count * 0.975f;

                sum = Limit(sum, maxSpeed);
                Vector2 steer = sum - Boids[index].velocity;
                steer = Limit(steer, maxForce);
                return (((steer + Seek(centroid, index)) / 10) + seperate);
            }

            return seperate;
        }

        //Cohesions + Alignment
        if (c_count > 0)
        {
            centroid /= c_count;
            sum /= c_count * 0.975f;

            sum = Limit(sum, maxSpeed);
            Vector2 steer = sum - Boids[index].velocity;
            steer = Limit(steer, maxForce);
            return (((steer + Seek(centroid, index)) / 10f) + seperate);
        }

        return Vector2.zero;
    }

    /*Separation: Steer slightly away from moving boids too close*/
    private Vector2 Separate(int index)
    {
        // This and the next two methods scan the whole Boids list rather than the quad tree.
        float desiredSeparation = 1.0f;
        Vector2 sum = Vector2.zero;
        int count = 0;
        for (int i = 0; i < Boids.Count; i++)
        {
            float distance = Vector2.Distance(Boids[index].position, Boids[i].position);

            //If clone is nearby or zero, Evens an issue when the distance is = 0 it means that it's in the exact same spot
            if ((distance > 0.125f) && (distance < desiredSeparation))
            {
                Vector2 diff = Boids[index].position - Boids[i].position;
                // Dividing by distance gives a unit vector, so every pushing neighbour counts
                // equally.
                diff /= distance;
                sum += diff;
                ++count;
            }
        }

        if (count > 0)
            sum /= count;

        if (sum.sqrMagnitude > 0)
        {
            sum.Normalize();
            sum *= maxSpeed;
            sum -= Boids[index].velocity;
            sum = Limit(sum, maxForce);
            return sum;
        }
        else
            return Vector2.zero;
    }

    /*Cohesion: Steer towards the mass center of local boids*/
    private Vector2 Cohesion(int index)
    {
        float desiredCohesion = 3.0f;
        Vector2 sum = Vector2.zero;
        int count = 0;

        foreach (BoidEntity birb in Boids)
        {
            float distance = Vector2.Distance(birb.position, Boids[index].position);
            // distance > 0 excludes this boid itself.
            if ((distance > 0) && (distance < desiredCohesion))
            {
                sum += birb.position;
                ++count;
            }
        }

        if (count > 0)
        {
            sum /= count;
            return Seek(sum, index);
        }
        else
            return Vector2.zero;
    }

    /*Alignment: Steer towards the average heading of neighbours*/
    private Vector2 Align(int index)
    {
        float desiredAlignment = 4.0f;
        Vector2 sum = Vector2.zero;
        int count = 0;
        for (int i = 0; i < Boids.Count; i++)
        {
            float distance = Vector2.Distance(Boids[index].position, Boids[i].position);

            //If clone is nearby or zero, Evens an issue when the distance is = 0 it means that it's in the exact same spot
            if ((distance > 0) && (distance < desiredAlignment))
            {
                sum += Boids[i].velocity;
                ++count;
            }
        }

        if (count > 0)
        {
            sum /= count;
            sum = Limit(sum, maxSpeed);
            Vector2 steer = sum - Boids[index].velocity;
            steer = Limit(steer, maxForce);
            return steer;
        }
        else
            return Vector2.zero;
    }

    /* Arrive: Approach target and slow down when the target is close. */
    private float Arrive(Vector2 t, int index)
    {
        float distance = Vector2.Distance(Boids[index].position, t);
        // Maps 1 to 10 units onto −0.5 to 0.75. At 5.5 units the factor is 0.125, and it turns
        // negative below 4.6 units, which reverses the seek into a push away from the player.
        float speed = Mathf.Clamp(map(distance, 1.0f, 10.0f, -0.5f, 0.75f), -0.5f, 1.75f);
        return speed;
    }

    /* Rotate to the desired rotation */
    Quaternion RotateToMovement(Vector2 look, Transform trans)
    {
        // A zero look keeps the current rotation, so LookRotation never receives a zero vector.
        if (look != Vector2.zero)
            return Quaternion.Slerp(trans.localRotation, Quaternion.LookRotation(new Vector3(look.x, 0.0f, look.y)), turnSpeed * Time.deltaTime);
        else
            return trans.localRotation;
    }

    float map(float measure, float a1, float a2, float b1, float b2)
    {
        return b1 + (measure - a1) * (b2 - b1) / (a2 - a1);
    }

    Vector2 Limit(Vector2 vector, float max)
    {
        // Compares squared lengths to avoid a square root; shorter vectors are returned unchanged.
        return (vector.sqrMagnitude > max * max) ? vector.normalized * max : vector;
    }

    private void OnApplicationQuit()
    {
        // In a built player the process is killed at quit; in the editor nothing extra happens.
        if (Application.isEditor != true)
            Process.GetCurrentProcess().Kill();
    }

}
