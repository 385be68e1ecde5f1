/*
 * Plays the demons scene and checks spawning, seeking, wrapping at the area edge, projectile
 * damage and player health. OnlyDemon trims DemonManager's boids to one demon at a chosen spot,
 * and Drop spawns a projectile at a point that callers set just above a target.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class DemonTests
{
    static List<Boid> Demons => GameObject.Find("DemonManager").GetComponent<DemonManager>().boids;
    static Transform Player => GameObject.Find("Player").transform;

    /// <summary>Keeps one demon and destroys the rest.</summary>
    static Boid OnlyDemon(Vector3 position)
    {
        Play.Scene("demons");
        // These first steps let the manager spawn its demons before they are trimmed; the later
        // two let the deferred destroys finish and the list drop them, so Single succeeds.
        Runner.Step(2);
        foreach (Boid other in Demons.Skip(1))
            Object.Destroy(other.gameObject);
        Demons[0].transform.position = position;
        Runner.Step(2);
        return Demons.Single();
    }

    static void Drop(Vector3 at)
    {
        var rock = new GameObject("Projectile");
        rock.transform.position = at;
        rock.AddComponent<Rigidbody>();
        rock.AddComponent<SphereCollider>();
        rock.AddComponent<Projectile>();
    }

    [Fact]
    public void Demons_spawn_in_the_area_and_move()
    {
        Play.Scene("demons");
        Runner.Step(1);
        Assert.Equal(20, Demons.Count);
        Vector3[] start = Demons.Select(d => d.transform.position).ToArray();
        // Every demon starts inside the 100 by 100 square centered on the origin.
        Assert.All(start, p => Assert.True(System.Math.Abs(p.x) <= 50 && System.Math.Abs(p.z) <= 50));
        Runner.Step(60);
        Assert.True(Demons.Select((d, i) => Vector3.Distance(d.transform.position, start[i])).Average() > 1.5f);
    }

    [Fact]
    public void A_demon_within_20_seeks_the_player_and_faces_it_within_5()
    {
        Boid demon = OnlyDemon(new Vector3(15, 0, 0));
        Runner.Step(180);
        float distance = Vector3.Distance(demon.transform.position, Player.position);
        Assert.True(distance < 12, $"distance {distance}");
        demon.transform.position = new Vector3(3, 0, 0);
        Runner.Step(90);
        Vector3 toPlayer = (Player.position - demon.transform.position).normalized;
        Assert.True(Vector3.Dot(demon.transform.forward, toPlayer) > 0.8f);
    }

    [Fact]
    public void A_demon_past_the_edge_wraps_to_the_other_side()
    {
        // Half a unit past the edge at x = 50, one step must carry it to the far side, below -48.
        Boid demon = OnlyDemon(new Vector3(50.5f, 0, 10));
        Runner.Step(1);
        Assert.True(demon.transform.position.x < -48);
    }

    [Fact]
    public void Two_projectiles_kill_a_demon_and_the_manager_drops_it()
    {
        Boid demon = OnlyDemon(new Vector3(30, 0, 30));
        Drop(demon.transform.position + new Vector3(0, 0.5f, 0));
        Runner.Step(1);
        // One hit takes the demon to 50; the second hit below leaves it destroyed.
        Assert.Equal(50, demon.GetComponent<Health>().health);
        Drop(demon.transform.position + new Vector3(0, 0.5f, 0));
        Runner.Step(2);
        // Unity's overloaded == reports a destroyed object as null even though the reference
        // remains.
        Assert.True(demon == null);
        Assert.Empty(Demons);
    }

    [Fact]
    public void The_player_tagged_health_is_not_destroyed_and_shows_its_bar()
    {
        Play.Scene("demons");
        Health health = GameObject.Find("Player").GetComponent<Health>();
        Runner.Step(1);
        Drop(Player.position + new Vector3(0, 0.5f, 0));
        Runner.Step(1);
        Assert.Equal(100, health.health);
        float bar = GameObject.Find("Vile_Full").transform.localScale.x;
        // 150 exceeds what is left, yet health stops at 0 and the player object survives, unlike a
        // demon.
        health.TakeDamage(150, 0);
        Runner.Step(10);
        Assert.True(health.IsDead);
        Assert.Equal(0, health.health);
        Assert.False(health == null);
        Assert.Equal(CursorLockMode.Confined, Cursor.lockState);
        Assert.True(GameObject.Find("Vile_Full").transform.localScale.x < bar * 0.7f);
    }
}
