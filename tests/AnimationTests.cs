/*
 * Checks the animation baker and the reader of baked animation files. J14 steps the bake scene
 * once with one bone turned and reads both the PNG in Application.dataPath and the baker's
 * animations texture. The other tests either build a file with AnimationFile and parse it through
 * Read, or step the instancing scene and inspect its mesh and material. AnimationFile must write
 * its fields in exactly the order the reader takes them, because nothing in the stream marks where
 * one field ends.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SkinnedInstancing;
using UnityEngine;
using Xunit;

public class AnimationTests
{
    [Fact]
    public void J14_the_baker_writes_a_256_square_png_with_four_columns_a_bone_in_four_rows()
    {
        Play.Scene("bake");
        string path = Path.Combine(Application.dataPath, "MyAnimations.png");
        File.Delete(path);
        SkinnedMeshRenderer skin = GameObject.Find("Man_Rigged").GetComponentInChildren<SkinnedMeshRenderer>();
        // Turning bone 1 makes its matrix differ from bone 0's, so swapped columns would fail the
        // checks below.
        skin.bones[1].localRotation = Quaternion.Euler(0, 90, 0);
        Runner.Step(1);

        byte[] png = File.ReadAllBytes(path);
        // Bytes 16 to 23 of a PNG are the IHDR width and height as big-endian 32-bit ints; 0, 0,
        // 1, 0 is 256, so the image is 256 by 256.
        Assert.Equal(new byte[] { 0, 0, 1, 0, 0, 0, 1, 0 }, png.Skip(16).Take(8));
        Texture2D texture = Scenes.Read<Texture2D>(GameObject.Find("Man_Rigged").GetComponent<AnimationBaker>(), "animations");
        for (int bone = 0; bone < 2; bone++)
            for (int row = 0; row < 4; row++)
                for (int column = 0; column < 4; column++)
                {
                    Vector4 axis = (skin.bones[bone].localToWorldMatrix * skin.sharedMesh.bindposes[bone]).GetColumn(column);
                    // Each element v is stored as v * scale + scale: at 0.5 an entry in -1..1 maps
                    // to 0..1, and the translation column at 0.25 fits -1..3 (its w of 1 gives
                    // 0.5). ToString compares at print precision rather than as exact floats.
                    float scale = column == 3 ? 0.25f : 0.5f;
                    Color pixel = texture.GetPixel(4 * bone + column, row);
                    Assert.Equal(new Vector4(axis.x * scale + scale, axis.y * scale + scale, axis.z * scale + scale, axis.w * scale + scale).ToString(),
                        new Vector4(pixel.r, pixel.g, pixel.b, pixel.a).ToString());
                }
        // Column 12 lies past the columns checked for bones 0 and 1 and must still be transparent.
        Assert.Equal(0, texture.GetPixel(12, 0).a);
    }

    /// <summary>Writes an animation file in the layout that SkinnedInstance reads.</summary>
    static byte[] AnimationFile(bool extraBones, params (int width, int height)[] textures)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        string[] names = { "Walk", "Attack", "Die" };
        writer.Write(names.Length);
        foreach (string name in names)
        {
            writer.Write(name);
            // Four ints per animation; the 2 matches the two frames of root-motion values written
            // for Walk below.
            writer.Write(0); writer.Write(0); writer.Write(2); writer.Write(24);
            writer.Write(name == "Walk");
            writer.Write((int)WrapMode.Loop);
            if (name == "Walk")
                for (int f = 0; f < 2; f++)
                    foreach (float v in new float[] { 0, 0, 1 + f, 0, 90, 0 }) writer.Write(v);
            writer.Write(0);
        }
        writer.Write(extraBones);
        if (extraBones)
        {
            writer.Write(1);
            writer.Write("Hand");
            // The floats are 0 to 15 in file order, so a column-major reader puts float 4 at row
            // 0, column 1.
            for (int j = 0; j < 16; j++) writer.Write((float)j);
        }
        writer.Write(textures.Length); writer.Write(0); writer.Write(0);
        foreach ((int width, int height) in textures)
        {
            // Each texture is a width, a height and a byte count of eight per pixel, then that
            // many zero bytes: a 4 by 2 texture gives 64.
            writer.Write(width); writer.Write(height); writer.Write(width * height * 8);
            writer.Write(new byte[width * height * 8]);
        }
        return stream.ToArray();
    }

    static (List<AnimationInfo> animations, ExtraBoneInfo extraBones, Texture2D[] textures) Read(byte[] file)
    {
        Play.Scene("instancing");
        return Scenes.ReadAnimationFile(GameObject.Find("Instancer").GetComponent<SkinnedInstance>(), new MemoryStream(file));
    }

    [Fact]
    public void J15_start_packs_bones_into_the_mesh_reads_the_shipped_file_and_binds_its_texture()
    {
        Play.Scene("instancing");
        SkinnedInstance instance = GameObject.Find("Instancer").GetComponent<SkinnedInstance>();
        Runner.Step(1);
        Mesh mesh = instance.prefab.GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh;
        var uv1 = new List<Vector4>();
        mesh.GetUVs(1, uv1);
        Assert.Equal(new Vector4(2, 3, 0, 0).ToString(), uv1[2].ToString());
        Assert.Equal(new Color(0.75f, 0.25f, 0, 0).ToString(), mesh.colors[3].ToString());
        Assert.Equal(8, instance.material.GetTexture("_boneTexture").width);
        Assert.Equal(new[] { 8, 4, 4, 51 }, new[] { "Width", "Height", "BlockWidth", "BlockHeight" }.Select(s => instance.material.GetInt("_boneTexture" + s)));
        Assert.Equal(FilterMode.Point, instance.material.GetTexture("_boneTexture").filterMode);

        var read = Scenes.ReadAnimationFile(instance, File.OpenRead(Path.Combine(Application.dataPath, "AnimationTexture", "Man_Rigged.bytes")));
        AnimationInfo run = read.animations.Single(a => a.animationName == "Run");
        Assert.Equal(20, run.velocity.Length);
        Assert.Equal("Footstep", run.eventList.Single().function);
        Assert.Null(read.animations.Single(a => a.animationName == "Idle").velocity);
        Assert.Null(read.extraBones);
    }

    [Fact]
    public void Animations_are_sorted_by_name_hash_and_root_motion_velocities_are_read_per_frame()
    {
        var read = Read(AnimationFile(false, (4, 2)));
        // string.GetHashCode is randomized per process on .NET Core, so the order is checked only
        // against the hashes of this run.
        Assert.Equal(read.animations.Select(a => a.animationName.GetHashCode()).OrderBy(h => h), read.animations.Select(a => a.animationNameHash));
        AnimationInfo walk = read.animations.Single(a => a.animationName == "Walk");
        Assert.Equal(new Vector3(0, 0, 2), walk.velocity[1]);
        Assert.Equal(new Vector3(0, 90, 0), walk.angularVelocity[1]);
        Assert.Equal(WrapMode.Loop, walk.wrapMode);
        Assert.Equal(4 * 2 * 8, read.textures[0].GetRawTextureData().Length);
    }

    [Fact]
    public void Extra_bones_are_read_with_column_major_bind_poses()
    {
        var read = Read(AnimationFile(true, (4, 2)));
        Assert.Equal("Hand", read.extraBones.extraBone.Single());
        Assert.Equal(4f, read.extraBones.extraBindPose[0][0, 1]);
        Assert.Equal(4, read.textures[0].width);
    }

    [Fact]
    public void Only_the_first_of_two_textures_is_bound_to_the_material()
    {
        string dir = Path.Combine(Path.GetTempPath(), "instancing-" + System.Guid.NewGuid());
        Directory.CreateDirectory(Path.Combine(dir, "src", "AnimationTexture"));
        File.WriteAllBytes(Path.Combine(dir, "src", "AnimationTexture", "Man_Rigged.bytes"), AnimationFile(false, (16, 8), (2, 2)));
        Play.Scene("instancing");
        // With this as the current directory, Start loads the file written above instead of the
        // shipped one.
        Directory.SetCurrentDirectory(dir);
        Runner.Step(1);
        Material material = GameObject.Find("Instancer").GetComponent<SkinnedInstance>().material;
        Assert.Equal(16, material.GetTexture("_boneTexture").width);
        Assert.Equal(8, material.GetInt("_boneTextureHeight"));
        Directory.Delete(dir, true);
    }
}
