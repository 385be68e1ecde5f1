/*
 * Prepares a skinned mesh and a material for GPU skinning driven by baked animation textures. On
 * Start it writes each vertex's four bone indices into UV channel 1 and its four bone weights into
 * vertex colors. These changes go to the shared mesh asset, so every renderer using that mesh sees
 * them. It then opens a .bytes file named after the prefab and reads three sections from it in
 * sequence: clips, optional extra bones, then textures. Finally it binds the first texture and its
 * size to the material.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using UnityEngine.Events;

namespace SkinnedInstancing {
    /// <summary>
    /// Requires prefab to contain at least one SkinnedMeshRenderer, and material to be assigned
    /// before Start runs.
    /// </summary>
    public class SkinnedInstance : MonoBehaviour {
        /// <summary>
        /// Its name also selects which .bytes file is loaded.
        /// </summary>
        public GameObject prefab;
        public Material material;

        private void Start() {
            // Only the first SkinnedMeshRenderer in the prefab hierarchy is used; an empty result
            // throws IndexOutOfRangeException.
            var mesh = prefab.transform.GetComponentsInChildren<SkinnedMeshRenderer>()[0].sharedMesh;
            var meshCol = new Color[mesh.vertexCount];
            var meshUVs = new List<Vector4>(mesh.vertexCount);
            for (int i = 0; i < mesh.vertexCount; ++i) {
                //遍历所有顶点权重中的骨骼索引
                var uv0 = mesh.boneWeights[i].boneIndex0;
                var uv1 = mesh.boneWeights[i].boneIndex1;
                var uv2 = mesh.boneWeights[i].boneIndex2;
                var uv3 = mesh.boneWeights[i].boneIndex3;

                // Bone indices are stored as float components, so indices 3, 7, 0, 0 become the
                // vector (3, 7, 0, 0) in UV set 1.
                var meshuv = new Vector4(uv0, uv1, uv2, uv3);
                meshUVs.Add(meshuv);

                var x = mesh.boneWeights[i].weight0;
                var y = mesh.boneWeights[i].weight1;
                var z = mesh.boneWeights[i].weight2;
                var w = mesh.boneWeights[i].weight3;

                // Weights go into color RGBA in the same slot order as the indices, so weight0
                // pairs with the index stored in x.
                meshCol[i] = new Color(x, y, z, w);
            }
            // Any existing second UV set on this mesh is overwritten.
            mesh.SetUVs(1, meshUVs);
            mesh.colors = meshCol;

            // The path is built from Application.dataPath, so the file must exist there at run
            // time; FileMode.Open throws if it is missing.
            using var fs = File.Open(Application.dataPath + "/AnimationTexture/" + prefab.name + ".bytes", FileMode.Open);
            var instanceAnimationInfo = new InstanceAnimationInfo();
            var reader = new BinaryReader(fs);
            // The reader only moves forward, so these calls must follow the file layout; swapping
            // them would misread every later field.
            instanceAnimationInfo.listAniInfo = ReadAnimationInfo(reader);
            instanceAnimationInfo.extraBoneInfo = ReadExtraBoneInfo(reader);
            var textures = ReadTexture(reader, prefab.name);
            fs.Close();

            // Only the first texture is bound, even when the file holds several.
            material.SetTexture("_boneTexture", textures[0]);
            material.SetInt("_boneTextureWidth", textures[0].width);
            material.SetInt("_boneTextureHeight", textures[0].height);
            material.SetInt("_boneTextureBlockWidth", 4);
            material.SetInt("_boneTextureBlockHeight", 51);
        }


        /// <summary>
        /// 从二进制数据中读取动画纹理
        /// </summary>
        /// <param name="reader">二进制读取器</param>
        /// <param name="prefabName">预制体的名字</param>
        private Texture2D[] ReadTexture(BinaryReader reader, string prefabName) {
            // LoadRawTextureData needs the byte count of the chosen format, for example 8 bytes
            // per texel for RGBAHalf versus 4 for RGBA32.
            TextureFormat format = TextureFormat.RGBAHalf;
            if(SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.OpenGLES2 ) {
                format = TextureFormat.RGBA32;
            }
            //从字节码文件中读取纹理的数量
            int textureCount = reader.ReadInt32();
            //读一个无用的数据
            reader.ReadInt32();
            //读一个无用的数据
            reader.ReadInt32();


            var textures = new Texture2D[textureCount];
            // Each texture record is width, height, a byte count, then that many raw bytes.
            for (int t = 0; t != textureCount; ++t) {
                int width = reader.ReadInt32();
                int height = reader.ReadInt32();
                int dataSize = reader.ReadInt32();
                var data = reader.ReadBytes(dataSize);

                // No mipmaps are created, and point filtering keeps each texel from blending with
                // its neighbours when sampled.
                var texture = new Texture2D(width, height, format, false);
                texture.LoadRawTextureData(data);
                texture.filterMode = FilterMode.Point;
                // Apply uploads the loaded data to the GPU.
                texture.Apply();
                textures[t] = texture;
            }
            return textures;
        }

        /// <summary>
        /// 将动画信息写入实例信息
        /// </summary>
        /// <param name="reader">二进制读取器</param>
        /// <returns>实例的站位动画</returns>
        private List<AnimationInfo> ReadAnimationInfo(BinaryReader reader) {
            // The clip table starts with a count; each clip holds its name, indices, frame count,
            // fps, root-motion flag, wrap mode, optional per-frame motion and its events.
            int aniLength = reader.ReadInt32();
            var listAniInfo = new List<AnimationInfo>();
            //遍历所有动画数量
            for (int animationIndex = 0; animationIndex != aniLength; ++animationIndex) {
                var animationInfo = new AnimationInfo();
                animationInfo.animationName = reader.ReadString();
                //获取动画名称的哈希值
                animationInfo.animationNameHash = animationInfo.animationName.GetHashCode();
                animationInfo.animationIndex = reader.ReadInt32();
                animationInfo.textureIndex = reader.ReadInt32();
                animationInfo.totalFrame = reader.ReadInt32();
                //读取fps帧率
                animationInfo.fps = reader.ReadInt32();
                //读取根节点动画
                animationInfo.rootMotion = reader.ReadBoolean();
                //循环动画
                animationInfo.wrapMode = (WrapMode)reader.ReadInt32();
                //检测是否将位移和角度差保存
                if (animationInfo.rootMotion) {
                    // Root-motion data exists only when the flag is true, as totalFrame records of
                    // six floats; for example, 30 frames take 180 floats (720 bytes). Otherwise
                    // both arrays stay null.
                    animationInfo.velocity = new Vector3[animationInfo.totalFrame];
                    animationInfo.angularVelocity = new Vector3[animationInfo.totalFrame];
                    //遍历所有帧，读取位移和角度差
                    for (int frameIndex = 0; frameIndex != animationInfo.totalFrame; ++frameIndex) {
                        animationInfo.velocity[frameIndex].x = reader.ReadSingle();
                        animationInfo.velocity[frameIndex].y = reader.ReadSingle();
                        animationInfo.velocity[frameIndex].z = reader.ReadSingle();

                        animationInfo.angularVelocity[frameIndex].x = reader.ReadSingle();
                        animationInfo.angularVelocity[frameIndex].y = reader.ReadSingle();
                        animationInfo.angularVelocity[frameIndex].z = reader.ReadSingle();
                    }
                }
                //从字节码文件中读取事件的数量
                int eventCount = reader.ReadInt32();
                // The list is created even when eventCount is zero, so it is empty rather than
                // null.
                animationInfo.eventList = new List<AnimationEvent>();
                //遍历事件数量
                for (int eventIndex = 0; eventIndex != eventCount; ++eventIndex) {
                    // Fields are read in a fixed order, so any mismatch with the file shifts every
                    // later read.
                    var animationEvent = new AnimationEvent();
                    //方法名
                    animationEvent.function = reader.ReadString();
                    //float参数
                    animationEvent.floatParameter = reader.ReadSingle();
                    //int参数
                    animationEvent.intParameter = reader.ReadInt32();
                    //string参数
                    animationEvent.stringParameter = reader.ReadString();
                    //时间（在哪一帧进行动画事件）
                    animationEvent.time = reader.ReadSingle();
                    //物体参数
                    animationEvent.objectParameter = reader.ReadString();
                    //添加事件
                    animationInfo.eventList.Add(animationEvent);
                }
                //将动画信息添加到实例信息中
                listAniInfo.Add(animationInfo);
            }
            //按动画名称的哈希值进行排序
            listAniInfo.Sort(new ComparerHash());
            return listAniInfo;
        }

        /// <summary>
        /// 额外骨骼信息
        /// </summary>
        /// <param name="reader">二进制读取器</param>
        private ExtraBoneInfo ReadExtraBoneInfo(BinaryReader reader) {
            // Returns null when the file's flag is false, so callers must handle a missing
            // extra-bone section.
            ExtraBoneInfo extraBoneInfo = null;//额外骨骼信息
            //是否有额外骨骼信息
            if (reader.ReadBoolean()) {
                extraBoneInfo = new ExtraBoneInfo();

                // Names and bind poses share one count; all names are read first, then all
                // matrices.
                int extraBoneLength = reader.ReadInt32();
                extraBoneInfo.extraBone = new string[extraBoneLength];
                extraBoneInfo.extraBindPose = new Matrix4x4[extraBoneLength];
                for (int i = 0; i != extraBoneInfo.extraBone.Length; ++i) {
                    extraBoneInfo.extraBone[i] = reader.ReadString();
                }
                for (int i = 0; i != extraBoneInfo.extraBindPose.Length; ++i) {
                    // The Matrix4x4 indexer is column-major, so float j goes to row j % 4 and
                    // column j / 4; for example, j = 6 sets row 2, column 1.
                    for (int j = 0; j != 16; ++j) {
                        extraBoneInfo.extraBindPose[i][j] = reader.ReadSingle();
                    }
                }
            }
            return extraBoneInfo;
        }
        /// <summary>
        /// All setup happens once in Start; nothing is refreshed per frame.
        /// </summary>
        private void Update() {

        }
    }

}
