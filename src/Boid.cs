/*
 * Steers one CharacterController-driven agent toward the object named "Player" using flocking
 * forces. A coroutine restarts itself at random intervals of 0.1 to 0.4 seconds; each pass sums
 * seek, separation, alignment and cohesion and blends the result into lastForce. Each frame,
 * Update starts from lastForce, adds a Perlin-noise flow force, caps the velocity, adds gravity,
 * moves the controller and turns the body. Neighbours come from the boids list on the DemonManager
 * object found in Start. The agent wraps across a 100-unit square centred on the origin, and
 * coming within 1.5 units of the target starts a one-second attack cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Boid : MonoBehaviour
{
    public float r = 6.0f;
    public float maxForce = 3.0f;
    public float maxSpeed = 5.0f;
    public float turnSpeed = 4.0f;
    /// <summary>
    /// Attack clears this flag and ReadyAttack sets it again after one second, so Arrive can
    /// trigger Attack at most once per second.
    /// </summary>
    private bool attackReady = true;
    CharacterController controller;
    private List<Boid> Boids;

    public Transform target;

    private Vector3 velocity;
    private Vector3 acceleration;
    private float gravity;
    /// <summary>
    /// Blended steering from the most recent coroutine pass; Update reuses it as the base
    /// acceleration every frame until the next pass.
    /// </summary>
    private Vector3 lastForce;
    /// <summary>
    /// Running Perlin offset that NoiseFlow advances every frame, so the noise field drifts over
    /// time.
    /// </summary>
    private float t;

    // Start is called before the first frame update
    void Start()
    {
        // Objects named "Player" and "DemonManager" must exist; if either is missing, the lookups
        // throw before the coroutine starts.
        controller = GetComponent<CharacterController>();
        target = GameObject.Find("Player").transform;
        Boids = GameObject.Find("DemonManager").GetComponent<DemonManager>().boids;
        StartCoroutine(ApplyBehaviors());
    }

    private IEnumerator ApplyBehaviors()
    {
        float delay = Random.Range(0.1f, 0.4f);

        // Forces are weighted before they are summed: seek 1.25, separation 1, alignment and
        // cohesion 0.25 each.
        Vector3 arriveForce = Seek(target.position) * 1.25f;
        Vector3 separationForce = Separate(Boids) * 1.0f;
        Vector3 alignmentForce = Align(Boids) * 0.25f;
        Vector3 cohesionForce = Cohesion(Boids) * 0.25f;

        applyForce(alignmentForce);
        applyForce(separationForce);
        applyForce(cohesionForce);
        // Seek only applies within 20 units, and Arrive's 0-to-1 factor fades it out close to the
        // target.
        if (Vector3.Distance(transform.position, target.position) < 20.0f)
            applyForce(arriveForce * Arrive(target.position));

        // The fraction is delay × deltaTime, for example 0.2 × 0.0167 ≈ 0.003. The result
        // therefore stays almost equal to the acceleration just summed, with only a slight pull
        // toward the previous lastForce.
        lastForce = Vector3.Slerp(acceleration, lastForce, delay * Time.deltaTime);
        // Cleared so the next pass sums from zero; Update reloads acceleration from lastForce
        // anyway.
        acceleration = Vector3.zero;

        yield return new WaitForSeconds(delay);
        // Each pass waits and then starts a fresh coroutine, so the behaviours keep updating for
        // as long as the object lives.
        StartCoroutine(ApplyBehaviors());
    }

    // Update is called once per frame
    void Update()
    {
        // Crossing ±50 on x or z teleports the agent to 49 on the opposite side and resets its
        // height to 0.1.
        if (transform.position.x > 50)
        {
            transform.position = new Vector3(-49, 0.1f, transform.position.z);
        }
        else if (transform.position.x < -50)
        {
            transform.position = new Vector3(49, 0.1f, transform.position.z);
        }
        if (transform.position.z > 50)
        {
            transform.position = new Vector3(transform.position.x, 0.1f, -49);
        }
        else if (transform.position.z < -50)
        {
            transform.position = new Vector3(transform.position.x, 0.1f, 49);
        }

        // The frame's acceleration starts from the last coroutine result, and the noise force is
        // added on top.
        acceleration = lastForce;
        applyForce(NoiseFlow(transform.localPosition) * 0.75f);

        velocity += acceleration;
        // The cap is maxForce times deltaTime, so velocity is a per-frame displacement: at 60 fps
        // and maxForce 3 it is at most 0.05 units per frame.
        velocity = Limit(velocity, maxForce * Time.deltaTime);

        // Gravity accumulates only while airborne and resets on the ground.
        if (!controller.isGrounded)
            gravity += Physics.gravity.y * Time.deltaTime;
        else
            gravity = 0;

        // Gravity is added after the cap, so this frame's vertical move is not limited by it.
        velocity.y += gravity;
        controller.Move(velocity);

        
        // Within 5 units the body turns to face the target; otherwise it faces the controller's
        // actual velocity.
        if (Vector3.Distance(target.position, transform.position) < 5.0f)
            controller.transform.localRotation = RotateToMovement(target.position - transform.position);
        else
        controller.transform.localRotation = RotateToMovement(controller.velocity);

        acceleration = Vector3.zero;
    }

    /// <summary>
    /// Attack only starts the cooldown.
    /// </summary>
    private void Attack() {
        attackReady = false;
        StartCoroutine(ReadyAttack());
    }

    IEnumerator ReadyAttack() {
        yield return new WaitForSeconds(1);
        attackReady = true;
    }

    //Apply a force to the vehicle
    void applyForce(Vector3 force)
    {
        // Forces keep adding up until ApplyBehaviors or the end of Update clears acceleration.
        acceleration += force;
    }

    /***BEHAVIORS***/

    //A vehicle that steers towards a target
    private Vector3 Seek(Vector3 t)
    {
        // Uses localPosition, which equals the world position only when the boid has no parent.
        Vector3 desired = t - transform.localPosition;
        desired.Normalize();
        desired *= maxSpeed;
        Vector3 steer = desired - velocity;
        // The desired vector is maxSpeed long and has the current velocity subtracted, then the
        // result is capped at maxForce. If the target sits on the boid, Normalize leaves zero and
        // the steer is just the negative velocity, capped.
        steer = Limit(steer, maxForce);
        return steer;
    }

    //Separate: Steer slightly away from moving boids too close
    private Vector3 Separate(List<Boid> Boids)
    {
        float desiredSeparation = 1.5f;
        Vector3 sum = Vector3.zero;
        int count = 0;
        // The loop variable is also the count, so it ends at Boids.Count and the average below
        // divides by the whole list size.
        for (count = 0; count < Boids.Count; count++)
        {
            float distance = Vector3.Distance(transform.position, Boids[count].transform.position);

            //If clone is nearby or zero, Evens an issue when the distance is = 0 it means that it's in the exact same spot
            if ((distance > 0.5f) && (distance < desiredSeparation))
            {
                Vector3 diff = transform.position - Boids[count].transform.position;
                // Dividing the offset by its own length gives a unit vector, so every pushing
                // neighbour counts equally however close it is.
                diff /= distance;
                sum += diff;
            }
        }

        if (count > 0)
            sum /= count;

        // The sum is normalized next, so only its direction matters here.
        if (sum.sqrMagnitude > 0)
        {
            sum.Normalize();
            sum *= maxSpeed;
            sum -= velocity;
            sum = Limit(sum, maxForce);
            return sum;
        }
        else
            return Vector3.zero;
    }

    //Cohesion
    private Vector3 Cohesion(List<Boid> boids)
    {
        float desiredCohesion = 5.0f;
        Vector3 sum = Vector3.zero;
        int count = 0;

        foreach (Boid birb in boids)
        {
            float distance = Vector3.Distance(birb.gameObject.transform.position, transform.position);
            // The distance > 0 test excludes this boid itself; neighbours under 5 units add their
            // positions.
            if ((distance > 0) && (distance < desiredCohesion))
            {
                sum += birb.gameObject.transform.position;
                ++count;
            }
        }

        if (count > 0)
        {
            sum /= count;
            // The average position becomes a target for Seek.
            return Seek(sum);
        }
        else
            return Vector3.zero;
    }

    //Alignment: alignment, grab the heading of neighbours and average it
    private Vector3 Align(List<Boid> Boids)
    {
        float desiredAlignment = 2.0f;
        Vector3 sum = Vector3.zero;
        int count = 0;
        for (int i = 0; i < Boids.Count; i++)
        {
            float distance = Vector3.Distance(transform.position, Boids[i].transform.position);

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
            Vector3 steer = sum - velocity;
            steer = Limit(steer, maxForce);
            return steer;
        }
        else
            return Vector3.zero;
    }

    //Arrive: Approach target and slow down when the target is close.
    private float Arrive(Vector3 t)
    {
        // The distance is measured on the x-z plane only.
        float distance = Vector3.Distance(new Vector3(transform.position.x, 0.0f, transform.position.z), new Vector3(t.x, 0.0f, t.z));
        // Maps 1 to 2 units onto 0 to 1, clamped. At 1.6 units the factor is 0.6; at 1 unit or
        // closer it is 0, and at 2 units or farther it is 1.
        float speed = Mathf.Clamp(map(distance, 1.0f, 2.0f, 0.0f, 1.0f), 0.0f, 1.0f);
        // As a side effect, closing within 1.5 units starts the attack cooldown.
        if (attackReady && distance < 1.5)
            Attack();
        return speed;
    }


    private Vector3 NoiseFlow(Vector3 pos)
    {
        // Noise scale and radius
        float scl = 100.0f;
        float rad = 0.5f;
        // Perlin offsets from the position and the running offset
        float xOff = (Mathf.Round(Mathf.Clamp(pos.x, 0, 1.0f)) / scl * rad) + t;
        float yOff = (Mathf.Round(Mathf.Clamp(pos.z, 0, 1.0f)) / scl * rad) + t;
        //Setting perlin noise target
        float x = Mathf.PerlinNoise(xOff, yOff) * 2.0f - 1.0f;
        // Perlin output in 0..1 is mapped to −1..1; z samples at products of the offsets so it
        // differs from x.
        float z = Mathf.PerlinNoise(xOff * yOff, yOff * yOff) * 2.0f - 1.0f;
        // The target is a point 100 units from the origin in the noise direction.
        Vector3 target = new Vector3(x, 0, z).normalized * 100.0f;
        // Steer towards target
        Vector3 outOfFrame = (target - transform.localPosition) * maxSpeed - velocity;
        outOfFrame = Limit(outOfFrame, maxForce);
        //Increment perlin offset
        t += Time.deltaTime * 0.025f;
        return outOfFrame;
    }

    //Wander: random noise on each axis
    Vector3 AddNoiseOnAngle(float min, float max)
    {
        float angle1 = UnityEngine.Random.Range(min, max);
        float angle2 = UnityEngine.Random.Range(min, max);
        float angle3 = UnityEngine.Random.Range(min, max);
        // Each random value is an angle in degrees, converted to radians before taking its sine.
        return new Vector3(Mathf.Sin((2 * Mathf.PI) * angle1 / 360), Mathf.Sin((2 * Mathf.PI) * angle2 / 360), Mathf.Sin((2 * Mathf.PI) * angle3 / 360));
    }

    Quaternion RotateToMovement(Vector3 look)
    {
        // Only the horizontal direction is used; a zero or purely vertical look keeps the current
        // rotation, so LookRotation never gets a zero vector.
        if (new Vector3(look.x, 0.0f, look.z) != Vector3.zero)
            return Quaternion.Slerp(controller.transform.localRotation, Quaternion.LookRotation(new Vector3(look.x, 0.0f, look.z)), turnSpeed * Time.deltaTime);
        else
            return controller.transform.localRotation;
    }

    float map(float measure, float a1, float a2, float b1, float b2)
    {
        return b1 + (measure - a1) * (b2 - b1) / (a2 - a1);
    }
    private Vector3 Limit(Vector3 vector, float max)
    {
        // Compares squared lengths to avoid a square root; vectors already short enough pass
        // through unchanged.
        return (vector.sqrMagnitude > max * max) ? vector.normalized * max : vector;
    }

}
