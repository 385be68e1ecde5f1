// Stand-in for the rendering, animation and UI parts of the Unity engine (UnityEngine,
// UnityEngine.Rendering, UnityEngine.UI): not Unity's code. Nothing is drawn or animated: these
// hold what is set on them and hand it back. Texture2D.EncodeToPNG writes a real PNG.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public BoneWeight[] boneWeights = new BoneWeight[0];
        public Matrix4x4[] bindposes = new Matrix4x4[0];
        public Color[] colors = new Color[0];
        readonly Dictionary<int, List<Vector4>> uvs = new Dictionary<int, List<Vector4>>();

        public int vertexCount => vertices.Length;

        public Bounds bounds
        {
            get
            {
                if (vertices.Length == 0) return new Bounds();
                Vector3 min = vertices[0], max = vertices[0];
                foreach (Vector3 v in vertices)
                {
                    min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                    max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
                }
                return new Bounds((min + max) / 2, max - min);
            }
        }

        public void SetUVs(int channel, List<Vector4> list) { uvs[channel] = new List<Vector4>(list); }

        public void GetUVs(int channel, List<Vector4> list)
        {
            list.Clear();
            if (uvs.TryGetValue(channel, out List<Vector4> set)) list.AddRange(set);
        }
    }

    public struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    public enum TextureFormat { RGBA32 = 4, RGBAHalf = 17 }

    public enum FilterMode { Point, Bilinear }

    public enum WrapMode { Default = 0, Loop = 2 }

    public class Texture2D : Object
    {
        public int width { get; }
        public int height { get; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        readonly Color[] pixels;
        byte[] rawData;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = Enumerable.Repeat(new Color(0, 0, 0, 0), width * height).ToArray();
        }

        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        /// <summary>
        /// Apply does nothing in this stub, while in Unity it uploads the pixels set since the last
        /// call to the GPU.
        /// </summary>
        public void Apply() { }
        /// <summary>
        /// The bytes are kept as given, with no length check and no effect on GetPixel or
        /// EncodeToPNG, while Unity throws when the data is too short for the size and format and
        /// otherwise replaces the texture's pixels.
        /// </summary>
        public void LoadRawTextureData(byte[] data) { rawData = data; }
        public byte[] GetRawTextureData() => rawData;

        /// <summary>Row y = 0 is the bottom of the picture.</summary>
        public byte[] EncodeToPNG()
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    int o = ((height - 1 - y) * width + x) * 4;
                    float[] channels = { c.r, c.g, c.b, c.a };
                    for (int k = 0; k < 4; k++) data[o + k] = (byte)Mathf.Round(Mathf.Clamp01(channels[k]) * 255);
                }
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(data, width, height, ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        readonly Dictionary<string, int> ints = new Dictionary<string, int>();
        public void SetTexture(string propertyName, Texture2D value) { textures[propertyName] = value; }
        public Texture2D GetTexture(string propertyName) => textures.GetValueOrDefault(propertyName);
        public void SetInt(string propertyName, int value) { ints[propertyName] = value; }
        public int GetInt(string propertyName) => ints.GetValueOrDefault(propertyName);
    }

    public class MaterialPropertyBlock { }

    public enum LightType { Spot, Point }

    public class Light : Component
    {
        public LightType type = LightType.Point;
        public float intensity = 1;
        public float range = 10;
        public float spotAngle = 30;
    }

    public class Camera : Component
    {
        public float nearClipPlane = 0.3f;

        /// <summary>The first active camera tagged MainCamera.</summary>
        public static Camera main =>
            PlayerLoop.Live().OfType<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");
    }

    public class AnimationClip : Object
    {
        /// <summary>
        /// Empty here, so sampling never moves the GameObject's bones, while Unity poses them as
        /// the clip stands at the given time.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public class Animator : Component
    {
        public float speed = 1;
        public RuntimeAnimatorController runtimeAnimatorController;
        public void Play(string stateName) { }
        public void Play(string stateName, int layer, float normalizedTime) { }
        public void Update(float deltaTime) { }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { }
        public void SetBool(string name, bool value) { }
    }

    public class SkinnedMeshRenderer : Component
    {
        public Transform[] bones = new Transform[0];
        public Mesh sharedMesh;
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }

    public enum GraphicsDeviceType { OpenGLES2 = 8, Null = 4 }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }
}

namespace UnityEngine.Events
{
    /// <summary>Only named in a using line.</summary>
    internal static class Placeholder { }
}
