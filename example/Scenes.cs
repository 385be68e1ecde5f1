// The scenes, built in code as the engine would load them, and what the screen shows of each.
// Meshes, materials and art are blank placeholders.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SkinnedInstancing;
using Unity.Collections;
using Unity.Entities;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>Scene names by the example's command names; the game is the scene GameManager reloads.</summary>
    public static readonly Dictionary<string, string> Names = new Dictionary<string, string>
    {
        ["game"] = "KreepAlive", ["flock"] = "flock", ["demons"] = "demons", ["bake"] = "bake", ["instancing"] = "instancing",
    };

    /// <summary>
    /// Holds the command name given to Start, not the scene name. Status switches on it, and any
    /// value it does not list, including "game", falls to the game line.
    /// </summary>
    static string current;

    /// <summary>Registers the scenes, loads one and makes the first default world.</summary>
    public static void Start(string scene)
    {
        // Layer 8 is named World before any scene builds, since BuildGame finds its wall's layer
        // with LayerMask.NameToLayer("World").
        LayerMask.layerNames[8] = "World";
        // Builders are keyed by scene name, which is the value side of Names, so a new scene needs
        // the same string in both places.
        PlayerLoop.scenes["KreepAlive"] = BuildGame;
        PlayerLoop.scenes["flock"] = BuildFlock;
        PlayerLoop.scenes["demons"] = BuildDemons;
        PlayerLoop.scenes["bake"] = BuildBake;
        PlayerLoop.scenes["instancing"] = BuildInstancing;
        // The quit flag and frame counter are reset so that calling Start again begins from a
        // cleared state.
        PlayerLoop.quit = false;
        Runner.frame = 0;
        current = scene;
        World.DisposeAllWorlds();
        // A command missing from Names throws KeyNotFoundException here, after the old worlds have
        // already been disposed.
        PlayerLoop.Load(Names[scene]);
        DefaultWorldInitialization.Initialize("Default World", false);
    }

    /// <summary>Sets a serialized private field, as the engine does when it loads a scene.</summary>
    static void Serialize(object target, string field, object value)
    {
        // GetField returns null for a misspelt name, or for a private field declared only on a
        // base class, and SetValue then throws NullReferenceException. A value not assignable to
        // the field's type makes SetValue throw ArgumentException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }

    /// <summary>
    /// Uses the same lookup as Serialize; the cast throws InvalidCastException when the stored
    /// value is not a T.
    /// </summary>
    public static T Read<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    /// <summary>
    /// The local position is set after parenting, so it is measured from the parent: the Torch at
    /// (0, 2, 0) sits 2 above the player.
    /// </summary>
    static GameObject Child(string name, GameObject parent, Vector3 localPosition)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        child.transform.localPosition = localPosition;
        return child;
    }

    /// <summary>
    /// Puts a Text component on a new child at the parent's origin and fills it with the given
    /// text.
    /// </summary>
    static Text Label(string name, GameObject parent, string text)
    {
        Text label = Child(name, parent, Vector3.zero).AddComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// Builds the player with its gun and torch, a HUD and two hidden panels wired into
    /// GameManager, a boid manager, a trigger named Charger and one wall.
    /// </summary>
    static void BuildGame()
    {
        var player = new GameObject("Player") { tag = "Player" };
        player.AddComponent<CharacterController>();
        player.AddComponent<Animator>();
        player.AddComponent<Energy>();
        var bar = new GameObject("HealthBar");
        bar.AddComponent<RectTransform>();
        // The bar gets a RectTransform because GameStatus reads sizeDelta.x through healthBar.
        player.AddComponent<PlayerHealth>().healthBar = bar.transform;
        player.AddComponent<PlayerControl>();
        player.AddComponent<CameraController>();
        AutoGun gun = player.AddComponent<AutoGun>();
        // The socket sits 1.5 up and 1 forward of the player, in the player's local space.
        gun.bulletSpawnSocket = Child("BulletSpawnSocket", player, new Vector3(0, 1.5f, 1)).transform;
        gun.playerTransform = player.transform;
        gun.bulletMesh = new Mesh();
        gun.bulletMaterial = new Material();
        Light torch = Child("Torch", player, new Vector3(0, 2, 0)).AddComponent<Light>();
        torch.type = LightType.Spot;
        torch.intensity = 2;
        torch.spotAngle = 60;
        torch.gameObject.AddComponent<LightController>();

        var hud = new GameObject("HUD");
        // HUD holds KillsPanel, which holds KillsText. GameStatus reaches the label as HUD child
        // 0, then child 0, so this nesting must stay.
        Label("KillsText", Child("KillsPanel", hud, Vector3.zero), "KILLS: 0");
        var gameOverPanel = new GameObject("GameOverPanel");
        // Title is the panel's child 0 and Score is child 1; GameStatus reads the game-over text
        // from child 1, so Score must stay second.
        Label("Title", gameOverPanel, "GAME OVER");
        Label("Score", gameOverPanel, "");
        gameOverPanel.SetActive(false);
        var pausePanel = new GameObject("PausePanel");
        Label("Title", pausePanel, "PAUSED");
        pausePanel.SetActive(false);
        GameManager manager = new GameObject("GameManager").AddComponent<GameManager>();
        manager.HUD = hud;
        manager.gameOverPanel = gameOverPanel;
        manager.pausePanel = pausePanel;

        BoidManager boids = new GameObject("BoidManager").AddComponent<BoidManager>();
        boids.boidPrefab = PlayerLoop.Prefab("Zombie");
        // boidMesh and boidMaterial are set by reflection, so these strings must match the field
        // names on BoidManager.
        Serialize(boids, "boidMesh", new Mesh());
        Serialize(boids, "boidMaterial", new Material());

        var charger = new GameObject("Charger");
        charger.transform.position = new Vector3(0, 0.5f, 4);
        charger.AddComponent<BoxCollider>().isTrigger = true;
        charger.AddComponent<Charger>().chargeTime = 2.0f;

        // The layer number comes from the name that Start gives layer 8.
        var wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("World") };
        wall.transform.position = new Vector3(0, 2, -15);
        // The box is 20 wide, 6 high and 1 deep about (0, 2, -15), so it spans x from -10 to 10, y
        // from -1 to 5 and z from -15.5 to -14.5.
        wall.AddComponent<BoxCollider>().size = new Vector3(20, 6, 1);
    }

    /// <summary>
    /// The flock scene holds only a bare tagged player and a controller pointed at that player and
    /// at the Man_Rigged prefab.
    /// </summary>
    static void BuildFlock()
    {
        var player = new GameObject("Player") { tag = "Player" };
        BoidsController flock = new GameObject("BoidsController").AddComponent<BoidsController>();
        flock.Player = player;
        flock.boid = PlayerLoop.Prefab("Man_Rigged");
    }

    static void BuildDemons()
    {
        var player = new GameObject("Player") { tag = "Player" };
        player.AddComponent<CharacterController>();
        player.AddComponent<Health>();
        new GameObject("Vile_Full");

        // The Demon prefab gets its CharacterController, Boid and Health here, before DemonManager
        // receives it.
        GameObject demon = PlayerLoop.Prefab("Demon");
        demon.AddComponent<CharacterController>();
        demon.AddComponent<Boid>();
        demon.AddComponent<Health>();
        new GameObject("DemonManager").AddComponent<DemonManager>().demon = demon;

        // Two falls of rocks over the whole area, one above each 10 by 10 cell.
        for (int i = 0; i < 200; i++)
        {
            var rock = new GameObject("Projectile");
            // Column is i % 10 and row is i / 10 % 10, each placed at -45 plus 10 times the index.
            // So i = 0 gives (-45, 20, -45), i = 99 gives (45, 20, 45), and i = 100 wraps back to
            // row 0 at (-45, 60, -45).
            rock.transform.position = new Vector3(-45 + 10 * (i % 10), i < 100 ? 20 : 60, -45 + 10 * (i / 10 % 10));
            rock.AddComponent<Rigidbody>();
            // With radius 3 inside a 10-unit cell, neighbouring rocks of one fall don't overlap.
            rock.AddComponent<SphereCollider>().radius = 3.0f;
            rock.AddComponent<Projectile>();
        }
    }

    /// <summary>
    /// Builds a rigged man: an Animator whose controller lists one clip named Run, a Body with a
    /// SkinnedMeshRenderer, a chain of three bones, and an AnimationBaker on the root.
    /// </summary>
    static void BuildBake()
    {
        var man = new GameObject("Man_Rigged");
        Animator animator = man.AddComponent<Animator>();
        animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Run" } } };
        SkinnedMeshRenderer skin = Child("Body", man, Vector3.zero).AddComponent<SkinnedMeshRenderer>();
        var bones = new Transform[3];
        for (int i = 0; i < bones.Length; i++)
            bones[i] = Child("Bone" + i, i == 0 ? man : bones[i - 1].gameObject, new Vector3(0, 0.5f, 0)).transform;
        skin.bones = bones;
        // Each bindpose translates by minus the bone's world position, the inverse of its bind
        // matrix when there is no rotation or scale: Bone2 at (0, 1.5, 0) gets (0, -1.5, 0). This
        // runs after the parenting loop, so the positions are final.
        skin.sharedMesh = new Mesh { bindposes = bones.Select(b => Matrix4x4.TRS(-b.position, Quaternion.identity, Vector3.one)).ToArray() };
        man.AddComponent<AnimationBaker>();
    }

    static void BuildInstancing()
    {
        // Gives the Man_Rigged prefab a Body child whose mesh has four vertices, then sets up an
        // Instancer with that prefab and a blank material.
        GameObject prefab = PlayerLoop.Prefab("Man_Rigged");
        var body = new GameObject("Body");
        body.transform.SetParent(prefab.transform);
        var mesh = new Mesh { vertices = new Vector3[4] };
        // Vertex i weighs 0.75 on bone i and 0.25 on bone (i + 1) % 4, so vertex 3 pairs bone 3
        // with bone 0; each pair of weights adds to 1.
        mesh.boneWeights = Enumerable.Range(0, 4).Select(i => new BoneWeight { boneIndex0 = i, boneIndex1 = (i + 1) % 4, weight0 = 0.75f, weight1 = 0.25f }).ToArray();
        body.AddComponent<SkinnedMeshRenderer>().sharedMesh = mesh;
        SkinnedInstance instance = new GameObject("Instancer").AddComponent<SkinnedInstance>();
        instance.prefab = prefab;
        instance.material = new Material();
    }

    /// <summary>One line of what the screen shows.</summary>
    public static string Status()
    {
        // Every status line starts with the game time to one decimal, such as t=3.2.
        string time = $"t={Time.time:F1}";
        switch (current)
        {
            case "flock":
                return $"{time} {FlockStatus()}";
            case "demons":
                return $"{time} {DemonsStatus()}";
            case "bake":
                return $"{time} {BakeStatus()}";
            case "instancing":
                return $"{time} {InstancingStatus()}";
            default:
                return $"{time} {GameStatus()}";
        }
    }

    /// <summary>
    /// Counts entities holding all the given component types in the default world, or gives 0
    /// before any default world exists. The temporary array is disposed once its length is read.
    /// </summary>
    static int Count(params System.Type[] types)
    {
        if (World.DefaultGameObjectInjectionWorld == null) return 0;
        NativeArray<Entity> entities = World.DefaultGameObjectInjectionWorld.EntityManager.CreateEntityQuery(types).ToEntityArray(Allocator.Temp);
        int count = entities.Length;
        entities.Dispose();
        return count;
    }

    static string GameStatus()
    {
        GameObject player = GameObject.Find("Player");
        // Until a Player object exists, the line is just loading.
        if (player == null) return "loading";
        GameManager manager = GameManager.instance;
        // Gives the distance from the main camera to a point 3.5 above the player, to two
        // decimals, or none when there is no main camera.
        string camera = Camera.main == null ? "none" : Vector3.Distance(Camera.main.transform.position, player.transform.position + new Vector3(0, 3.5f, 0)).ToString("F2");
        Light torch = player.GetComponentInChildren<Light>();
        Text kills = manager.HUD.transform.GetChild(0).GetChild(0).GetComponent<Text>();
        string line = $"player={player.transform.position} heading={player.transform.eulerAngles.y:F0} health={player.GetComponent<PlayerHealth>().health}" +
            $" bar={player.GetComponent<PlayerHealth>().healthBar.GetComponent<RectTransform>().sizeDelta.x:F0}" +
            $" energy={player.GetComponent<Energy>().GetEnergyTotal():F3} camera={camera} light={torch.intensity:F2}" +
            $" bullets={Count(typeof(BulletComponent))} boids={Count(typeof(BoidComponent))} hud=\"{kills.text}\"";
        // Flags are appended in this order, so a paused game-over run reads PAUSED GAME OVER.
        if (!manager.HUD.activeSelf) line += " (HUD hidden)";
        if (manager.isPaused) line += " PAUSED";
        if (manager.isGameOver) line += $" GAME OVER \"{manager.gameOverPanel.transform.GetChild(1).GetComponent<Text>().text}\"";
        if (PlayerLoop.quit) line += " quit";
        return line;
    }

    static string FlockStatus()
    {
        BoidsController flock = GameObject.Find("BoidsController").GetComponent<BoidsController>();
        // Boids is read by reflection from BoidsController, so both its name and its
        // List<BoidEntity> type must match the field.
        List<BoidEntity> boids = Read<List<BoidEntity>>(flock, "Boids");
        // Distances are taken on the x-z plane, with the player's z used as the second coordinate.
        Vector2 player = new Vector2(flock.Player.transform.position.x, flock.Player.transform.position.z);
        float[] distances = boids.Select(b => Vector2.Distance(b.position, player)).ToArray();
        // Average throws on an empty sequence, so an empty flock reports a mean of 0.
        return $"boids={boids.Count} mean distance to player={(distances.Length == 0 ? 0 : distances.Average()):F2} within 10={distances.Count(d => d < 10)}";
    }

    static string DemonsStatus()
    {
        List<Boid> demons = GameObject.Find("DemonManager").GetComponent<DemonManager>().boids;
        // Guarded for the same reason: with no demons the mean speed is 0.
        float speed = demons.Count == 0 ? 0 : demons.Average(d => d.GetComponent<CharacterController>().velocity.magnitude);
        return $"demons={demons.Count} mean speed={speed:F2} health=[{string.Join(" ", demons.Select(d => d.GetComponent<Health>().health))}]";
    }

    static string BakeStatus()
    {
        string path = Path.Combine(Application.dataPath, "MyAnimations.png");
        // Until MyAnimations.png exists under Application.dataPath, this is all the line says.
        if (!File.Exists(path)) return "no PNG yet";
        byte[] png = File.ReadAllBytes(path);
        // A PNG starts with an 8-byte signature, then the IHDR chunk's 4-byte length and 4-byte
        // type. So width sits in bytes 16 to 19 and height in bytes 20 to 23, each big-endian:
        // bytes 0, 0, 1, 0 give 256.
        int width = png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19], height = png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23];
        // The baked texture comes from the baker's animations field by reflection. Its 4 by 4
        // corner is listed row by row, with y from 0 to 3.
        Texture2D texture = Read<Texture2D>(GameObject.Find("Man_Rigged").GetComponent<AnimationBaker>(), "animations");
        IEnumerable<string> rows = Enumerable.Range(0, 4).Select(y => $"row {y}: " + string.Join(" ", Enumerable.Range(0, 4).Select(x => texture.GetPixel(x, y))));
        return $"wrote {path} {width}x{height} {png.Length} bytes; " + string.Join("; ", rows);
    }

    /// <summary>Reads an animation file with SkinnedInstance's own readers.</summary>
    public static (List<AnimationInfo> animations, ExtraBoneInfo extraBones, Texture2D[] textures) ReadAnimationFile(SkinnedInstance instance, Stream stream)
    {
        var reader = new BinaryReader(stream);
        // GetMethod returns null when a name is wrong, which makes Invoke throw
        // NullReferenceException. An exception inside a reader reaches the caller wrapped in
        // TargetInvocationException.
        object Call(string method, params object[] args) =>
            typeof(SkinnedInstance).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(instance, args);
        var animations = (List<AnimationInfo>)Call("ReadAnimationInfo", reader);
        var extraBones = (ExtraBoneInfo)Call("ReadExtraBoneInfo", reader);
        return (animations, extraBones, (Texture2D[])Call("ReadTexture", reader, instance.prefab.name));
    }

    static string InstancingStatus()
    {
        SkinnedInstance instance = GameObject.Find("Instancer").GetComponent<SkinnedInstance>();
        // The file is AnimationTexture/<prefab name>.bytes under Application.dataPath, which is
        // Man_Rigged.bytes in the instancing scene.
        var read = ReadAnimationFile(instance, File.OpenRead(Path.Combine(Application.dataPath, "AnimationTexture", instance.prefab.name + ".bytes")));
        IEnumerable<string> animations = read.animations.Select(a =>
            $"{a.animationName} frames={a.totalFrame} fps={a.fps} rootMotion={a.rootMotion}{(a.rootMotion ? " v0=" + a.velocity[0] : "")} events=[{string.Join(",", a.eventList.Select(e => e.function + "@" + e.time))}]");
        Material m = instance.material;
        // The first SkinnedMeshRenderer under the prefab is the Body added in BuildInstancing. Two
        // entries each of its mesh's second UV channel and of its colours are listed.
        Mesh mesh = instance.prefab.GetComponentsInChildren<SkinnedMeshRenderer>()[0].sharedMesh;
        var uv1 = new List<Vector4>();
        mesh.GetUVs(1, uv1);
        // A null extra-bone record prints as none.
        string bones = read.extraBones == null ? "none" : string.Join(",", read.extraBones.extraBone);
        // A missing _boneTexture leaves its size blank through the null-conditional reads.
        return $"animations: {string.Join("; ", animations)}; extra bones: {bones};" +
            $" material: texture {m.GetTexture("_boneTexture")?.width}x{m.GetTexture("_boneTexture")?.height} ints {m.GetInt("_boneTextureWidth")},{m.GetInt("_boneTextureHeight")},{m.GetInt("_boneTextureBlockWidth")},{m.GetInt("_boneTextureBlockHeight")};" +
            $" uv1 {string.Join(" ", uv1.Take(2))} colours {string.Join(" ", mesh.colors.Take(2))}";
    }
}
