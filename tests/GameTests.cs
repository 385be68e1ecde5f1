/*
 * Plays the game scene, where the player is a GameObject while boids and bullets are ECS entities,
 * and checks movement, the camera, energy, the torch, shooting, damage, pause and game over. All
 * copies the entities that match a set of component types out of a temporary query array, and At
 * reads an entity's Translation. OnlyBoid leaves one boid in a chosen place, and Hurt queues
 * damage to the player as a new entity. Every test begins with Start, which loads the scene and
 * steps once; inputs are named in the strings passed to Runner.Step.
 */
using System.Linq;
using Unity.Collections;
using Unity.Entities;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameTests
{
    static GameObject Player => GameObject.Find("Player");
    static EntityManager Entities => World.DefaultGameObjectInjectionWorld.EntityManager;
    /// <summary>
    /// The camera distance is measured from a point 3.5 above the player's position.
    /// </summary>
    static Vector3 Head => Player.transform.position + new Vector3(0, 3.5f, 0);
    static float CameraDistance => Vector3.Distance(Camera.main.transform.position, Head);

    static Entity[] All(params System.Type[] types)
    {
        NativeArray<Entity> found = Entities.CreateEntityQuery(types).ToEntityArray(Allocator.Temp);
        Entity[] result = Enumerable.Range(0, found.Length).Select(i => found[i]).ToArray();
        // The entities are copied into a managed array first because the Temp allocation is freed
        // here.
        found.Dispose();
        return result;
    }

    static Vector3 At(Entity entity) => Entities.GetComponentData<Translation>(entity).Value;

    static void Start()
    {
        Play.Scene("game");
        Runner.Step(1);
    }

    /// <summary>Keeps one boid, standing still at the given place.</summary>
    static Entity OnlyBoid(Vector3 at)
    {
        Entity[] boids = All(typeof(BoidComponent));
        foreach (Entity other in boids.Skip(1))
            Entities.DestroyEntity(other);
        Entities.SetComponentData(boids[0], new Translation { Value = at });
        Entities.SetComponentData(boids[0], new BoidComponent());
        return boids[0];
    }

    static void Hurt(int damage)
    {
        // A bare entity with this component is enough to hurt the player, as J9 and the game-over
        // test show.
        Entity hurt = Entities.CreateEntity(typeof(DamagePlayerComponent));
        Entities.SetComponentData(hurt, new DamagePlayerComponent { Value = damage });
    }

    [Fact]
    public void J1_the_player_walks_relative_to_the_camera_past_the_dead_zone_and_turns_with_the_second_stick_or_the_mouse()
    {
        Start();
        Runner.Step(60, "Vertical=1");
        Assert.InRange(Player.transform.position.z, 3.5f, 6);
        // 0.09 on the horizontal axis lies inside the dead zone, so x must stay at 0 to two
        // decimals.
        Runner.Step(30, "Horizontal=0.09");
        Assert.Equal(0, Player.transform.position.x, 2);
        Runner.Step(120, "Horizontal2=1");
        Assert.True(Vector3.Dot(Player.transform.forward, new Vector3(1, 0, 0)) > 0.3f);
        Runner.Step(120, "Mouse X=-1");
        Assert.True(Player.transform.forward.x < 0);

        // E turns the camera (by 50 degrees over 30 steps, per J2), after which forward input must
        // move the player along the camera's yaw.
        Runner.Step(30, "E");
        Vector3 from = Player.transform.position;
        Runner.Step(120, "Vertical=1");
        Vector3 moved = Player.transform.position - from;
        Assert.Equal(Camera.main.transform.eulerAngles.y, System.MathF.Atan2(moved.x, moved.z) * Mathf.Rad2Deg, 0);
    }

    [Fact]
    public void J1_a_held_jump_lifts_and_lands_with_no_new_jump_for_a_second()
    {
        Start();
        int takeOffs = 0;
        float lastY = 0, top = 0;
        for (int i = 0; i < 100; i++)
        {
            Runner.Step(1, "Jump");
            float y = Player.transform.position.y;
            // Counts the steps that leave y = 0; 100 held steps must give exactly two take-offs
            // and reach a height above 1.
            if (lastY == 0 && y > 0) takeOffs++;
            top = Mathf.Max(top, y);
            lastY = y;
        }
        Assert.Equal(2, takeOffs);
        Assert.True(top > 1);
    }

    [Fact]
    public void J2_the_camera_is_made_follows_at_the_energy_distance_orbits_and_comes_in_at_a_wall()
    {
        Start();
        Runner.Step(1);
        Assert.Equal("Main Camera", Camera.main.name);
        // Full energy puts the camera 5.5 from the head, and zero energy puts it 3 away, to one
        // decimal.
        Assert.Equal(5.5f, CameraDistance, 1);
        Player.GetComponent<Energy>().energy = 0;
        Runner.Step(1);
        Assert.Equal(3f, CameraDistance, 1);

        float yaw = Camera.main.transform.eulerAngles.y;
        Runner.Step(30, "E");
        Assert.Equal(50f, Camera.main.transform.eulerAngles.y - yaw, 0);
        Runner.Step(30, "Q");
        Player.GetComponent<Energy>().energy = 100;
        // At z = -12 the camera would meet a wall, so it must come in to between 1 and 3.
        Player.transform.position = new Vector3(0, 0, -12);
        Runner.Step(1);
        Assert.InRange(CameraDistance, 1, 3);
    }

    [Fact]
    public void J3_energy_drains_and_walking_into_a_charger_refills_it()
    {
        Start();
        Energy energy = Player.GetComponent<Energy>();
        // With Start's step this makes 60 steps, after which the energy total reads 0.99.
        Runner.Step(59);
        Assert.Equal(0.99f, energy.GetEnergyTotal(), 3);
        energy.energy = 0;
        Runner.Step(90, "Vertical=1");
        Assert.True(GameObject.Find("Charger").GetComponent<Charger>().isPickUp);
        Runner.Step(150);
        Assert.InRange(energy.energy, 90, 99);
    }

    [Fact]
    public void J3_a_used_charger_gives_nothing_and_a_refill_stops_at_the_maximum()
    {
        Start();
        GameObject.Find("Charger").GetComponent<Charger>().isPickUp = true;
        Player.GetComponent<Energy>().energy = 50;
        Runner.Step(90, "Vertical=1");
        // The charger was already used, so walking into it adds nothing and the drain takes energy
        // below 50.
        Assert.True(Player.GetComponent<Energy>().energy < 50);

        // A second Start loads a fresh scene, whose unused charger tops full energy up to exactly
        // 100 and no more.
        Start();
        Runner.Step(90, "Vertical=1");
        Assert.Equal(100, Player.GetComponent<Energy>().energy);
    }

    [Fact]
    public void J4_the_light_scales_with_the_energy_total_over_the_decay_rate()
    {
        Start();
        Player.GetComponent<Energy>().energy = 50;
        Runner.Step(1);
        Light torch = Player.GetComponentInChildren<Light>();
        // At half energy the torch reads an intensity of 0.5 and a 15 degree spot angle.
        Assert.Equal(0.5f, torch.intensity, 2);
        Assert.Equal(15f, torch.spotAngle, 1);
    }

    [Fact]
    public void J5_J6_a_bullet_leaves_the_socket_along_the_player_flies_25_a_second_and_expires_in_2()
    {
        Start();
        Runner.Step(1, "Fire1");
        Entity bullet = All(typeof(BulletComponent)).Single();
        Vector3 socket = Player.GetComponent<AutoGun>().bulletSpawnSocket.position;
        // One step at 25 units a second moves the bullet 25/60 along +z from the socket, so this
        // assumes 60 steps a second and a player facing +z.
        Assert.Equal(socket + new Vector3(0, 0, 25 / 60f), At(bullet));
        Assert.Equal(50, Entities.GetComponentData<DamageComponent>(bullet).Value);
        Assert.Equal(0, Entities.GetBuffer<HitEntity>(bullet).Length);
        Assert.Equal(new Vector3(0.03f, 0.03f, 0.15f), (Vector3)Entities.GetComponentData<NonUniformScale>(bullet).Value);

        Runner.Step(59);
        // After 60 steps in all, the bullet is 25 ahead of the socket.
        Assert.Equal(socket.z + 25, At(bullet).z, 1);
        Runner.Step(59, "Fire1");
        // Holding Fire1 for 59 steps makes 10 bullets in all, counting the first.
        Assert.Equal(10, All(typeof(BulletComponent)).Length);
        Runner.Step(2);
        // By now the first bullet has lived 121 steps, past its 2 seconds.
        Assert.False(Entities.Exists(bullet));
    }

    [Fact]
    public void J7_two_bullets_kill_a_boid_each_hitting_it_once_and_kills_counts_it_once()
    {
        Start();
        // The boid stands 8 ahead, which a bullet passes within its first 20 steps.
        Entity boid = OnlyBoid(new Vector3(0, 0, 8));
        Runner.Step(1, "Fire1");
        Runner.Step(20);
        Assert.Equal(50, Entities.GetComponentData<LifeComponent>(boid).Life);
        // The bullet's HitEntity buffer holds one entry: the bullet hit the boid once, not once a
        // step.
        Assert.Equal(1, Entities.GetBuffer<HitEntity>(All(typeof(BulletComponent)).Single()).Length);

        Runner.Step(1, "Fire1");
        Runner.Step(20);
        Assert.False(Entities.Exists(boid));
        Runner.Step(120);
        Assert.Empty(All(typeof(BulletComponent)));
        Assert.Equal(1, GameManager.gameState[0].Kills);
        Assert.Equal("KILLS: 1", GameManager.instance.HUD.transform.GetChild(0).GetChild(0).GetComponent<Text>().text);
    }

    [Fact]
    public void J8_the_crowd_spawns_scattered_and_closes_on_the_player()
    {
        Start();
        Entity[] boids = All(typeof(BoidComponent), typeof(LifeComponent), typeof(Hit));
        Assert.Equal(100, boids.Length);
        // More than 90 distinct x values among 100 boids shows that they were scattered rather
        // than stacked.
        Assert.True(boids.Select(b => At(b).x).Distinct().Count() > 90);
        Assert.All(boids, b => Assert.Equal(100, Entities.GetComponentData<LifeComponent>(b).Life));
        float before = boids.Average(b => At(b).magnitude);
        Runner.Step(60);
        // In 60 steps the average distance from the origin must fall by 4 to 6.1.
        Assert.InRange(before - boids.Average(b => At(b).magnitude), 4, 6.1f);
    }

    [Fact]
    public void J8_J9_a_boid_in_reach_hurts_once_then_waits_out_its_cooldown()
    {
        Start();
        PlayerHealth health = Player.GetComponent<PlayerHealth>();
        Entity boid = OnlyBoid(new Vector3(0, 0, 1));
        Runner.Step(2);
        // A boid 1 away hurts for 10 within two steps, then swaps DamagePlayerComponent for
        // DamagePlayerCooldown.
        Assert.Equal(90, health.health);
        Assert.True(Entities.HasComponent<DamagePlayerCooldown>(boid));
        Assert.False(Entities.HasComponent<DamagePlayerComponent>(boid));
        Runner.Step(115);
        Assert.Equal(90, health.health);
        // No second hit comes within 117 steps in all, but one comes within 127, so the cooldown
        // ends between the two.
        Runner.Step(10);
        Assert.Equal(80, health.health);
    }

    [Fact]
    public void J9_damage_is_taken_once_the_bar_follows_and_at_0_the_player_is_dead()
    {
        Start();
        PlayerHealth health = Player.GetComponent<PlayerHealth>();
        // The last boid is sent far off, so only the queued damage reaches the player.
        OnlyBoid(new Vector3(100, 0, 100));
        Hurt(30);
        Runner.Step(3);
        Assert.Equal(70, health.health);
        // The bar width is (1920 - 90) times the health fraction: 1830 * 0.7 = 1281 at 70 health.
        Assert.Equal((1920 - 90f) * 0.7f, health.healthBar.GetComponent<RectTransform>().sizeDelta.x, 1);
        Hurt(100);
        // 100 against the 70 left stops at 0 and marks the player dead.
        Runner.Step(1);
        Assert.Equal(0, health.health);
        Assert.True(health.isDead);
    }

    [Fact]
    public void J10_pause_freezes_the_world_and_hides_the_HUD()
    {
        Start();
        Runner.Step(1, "Fire1");
        Entity bullet = All(typeof(BulletComponent)).Single();
        Entity boid = All(typeof(BoidComponent)).First();
        Runner.Step(1, "P");
        Assert.True(GameManager.instance.pausePanel.activeSelf);
        Assert.False(GameManager.instance.HUD.activeSelf);
        Vector3 bulletAt = At(bullet), boidAt = At(boid), playerAt = Player.transform.position;
        // While the game is paused, 30 steps of moving and firing change no position and add no
        // bullet.
        Runner.Step(30, "Vertical=1", "Fire1");
        Assert.Equal(bulletAt, At(bullet));
        Assert.Equal(boidAt, At(boid));
        Assert.Equal(playerAt, Player.transform.position);
        Assert.Single(All(typeof(BulletComponent)));
        Runner.Step(1, "Escape");
        Assert.False(GameManager.instance.isPaused);
        Assert.True(GameManager.instance.HUD.activeSelf);
    }

    [Fact]
    public void J10_game_over_shows_the_kills_then_Fire1_restarts_afresh_and_Escape_quits()
    {
        Start();
        OnlyBoid(new Vector3(0, 0, 8));
        // Firing for 60 steps kills the boid placed 8 ahead, so the game-over text counts 1.
        Runner.Step(60, "Fire1");
        World oldWorld = World.DefaultGameObjectInjectionWorld;
        Hurt(100);
        Runner.Step(2);
        Assert.True(GameManager.instance.isGameOver);
        Assert.True(GameManager.instance.gameOverPanel.activeSelf);
        Assert.Equal("You killed 1 zombies!!", GameManager.instance.gameOverPanel.transform.GetChild(1).GetComponent<Text>().text);
        Entity bullet = All(typeof(BulletComponent)).Last();
        Vector3 bulletAt = At(bullet);
        Runner.Step(30);
        Assert.Equal(bulletAt, At(bullet));

        Runner.Step(1, "Fire1");
        Runner.Step(2);
        // Restarting builds a new default World, with kills, boids and health back at their
        // starting values.
        Assert.NotSame(oldWorld, World.DefaultGameObjectInjectionWorld);
        Assert.False(GameManager.instance.isGameOver);
        Assert.Equal(0, GameManager.gameState[0].Kills);
        Assert.Equal(100, All(typeof(BoidComponent)).Length);
        Assert.Equal(100, Player.GetComponent<PlayerHealth>().health);

        Hurt(100);
        Runner.Step(2);
        // Runner.Step returns false once Escape at game over has quit, which PlayerLoop.quit
        // confirms.
        Assert.False(Runner.Step(1, "Escape"));
        Assert.True(PlayerLoop.quit);
    }
}
