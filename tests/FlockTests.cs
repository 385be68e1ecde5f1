/*
 * Plays the flock scene and reads BoidsController's private Boids and BoidColliders lists, whose
 * entries must pair up by index. Boid i moves in a plane with a 2D position (x, y), and body i
 * stands at (x, 0, y).
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class FlockTests
{
    static BoidsController Flock => GameObject.Find("BoidsController").GetComponent<BoidsController>();
    static List<BoidEntity> Boids => Scenes.Read<List<BoidEntity>>(Flock, "Boids");
    static List<Transform> Bodies => Scenes.Read<List<Transform>>(Flock, "BoidColliders");

    [Fact]
    public void Flock_spawns_2048_in_the_area_and_those_near_the_player_close_in()
    {
        Play.Scene("flock");
        Runner.Step(1);
        Assert.Equal(2048, Boids.Count);
        Assert.Equal(2048, Bodies.Count(t => t.name == "Man_Rigged"));
        // Boids between 6 and 10 from the origin are tracked to show the flock closing in over 120
        // steps.
        BoidEntity[] near = Boids.Where(b => b.position.magnitude < 10 && b.position.magnitude > 6).ToArray();
        float before = near.Average(b => b.position.magnitude);

        Runner.Step(120);
        Assert.True(near.Average(b => b.position.magnitude) < before);
        Assert.All(Boids, b => Assert.True(Mathf.Max(System.Math.Abs(b.position.x), System.Math.Abs(b.position.y)) < 51));
        Assert.True(Vector3.Distance(new Vector3(Boids[7].position.x, 0, Boids[7].position.y), Bodies[7].position) < 0.2f);
    }

    [Fact]
    public void A_destroyed_boid_object_leaves_both_lists_in_step()
    {
        Play.Scene("flock");
        Runner.Step(1);
        Transform gone = Bodies[5];
        BoidEntity next = Boids[6];
        // Destroying body 5 must remove boid 5 too, so boid 6 shifts to index 5 and still matches
        // its body.
        Object.Destroy(gone.gameObject);
        Runner.Step(2);
        Assert.Equal(2047, Boids.Count);
        Assert.Equal(2047, Bodies.Count);
        Assert.Same(next, Boids[5]);
        Assert.True(Vector3.Distance(new Vector3(next.position.x, 0, next.position.y), Bodies[5].position) < 0.2f);
    }

    [Fact]
    public void A_boid_past_the_edge_bounces_back()
    {
        Play.Scene("flock");
        Runner.Step(1);
        BoidEntity boid = Boids[0];
        boid.position = new Vector2(50, 0);
        // At the edge x = 50 and still heading outward, one step must both pull the boid back and
        // flip its velocity.
        boid.velocity = new Vector2(0.16f, 0);
        Runner.Step(1);
        Assert.True(boid.position.x < 50);
        Assert.True(boid.velocity.x < 0);
    }

    [Fact]
    public void Two_boids_closer_than_the_separation_distance_move_apart()
    {
        Play.Scene("flock");
        Runner.Step(1);
        // All bodies but two are destroyed, so the pair below feels no other boids.
        foreach (Transform body in Bodies.Skip(2))
            Object.Destroy(body.gameObject);
        Runner.Step(1);
        Boids[0].position = new Vector2(30, 30);
        Boids[1].position = new Vector2(30.3f, 30);
        Boids[0].velocity = Boids[1].velocity = Vector2.zero;
        Runner.Step(5);
        Assert.True(Vector2.Distance(Boids[0].position, Boids[1].position) > 0.6f);
    }
}
