/*
 * Defines plain data containers for baked animation metadata: a list of per-clip AnimationInfo,
 * extra bone names with bind poses, and per-clip event entries. ComparerHash orders AnimationInfo
 * records by animationNameHash, so a list sorted with it can be searched by hash.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SkinnedInstancing
{
    public class InstanceAnimationInfo
    {
        public List<AnimationInfo> listAniInfo;
        public ExtraBoneInfo extraBoneInfo;
    }

    public class AnimationEvent
    {
        public string function;
        public int intParameter;
        public float floatParameter;
        public string stringParameter;
        public string objectParameter;
        public float time;
    }

    public class AnimationInfo
    {
        public string animationName;
        /// <summary>
        /// This is the key ComparerHash sorts on.
        /// </summary>
        public int animationNameHash;
        public int totalFrame;  // 帧动画的帧数，可能有事件帧
        public int fps;
        public int animationIndex;
        public int textureIndex;

        public bool rootMotion; // 移动的控制
        public Vector3[] velocity;        // 线速度  = 移动距离(m)/时间(s)
        public Vector3[] angularVelocity; // 角速度  = 旋转角度(度)/时间(秒)

        public WrapMode wrapMode;   // 循环的方式

        public List<AnimationEvent> eventList;
    }

    public class ExtraBoneInfo
    {
        public string[] extraBone;
        public Matrix4x4[] extraBindPose;
    }

    public class ComparerHash : IComparer<AnimationInfo>
    {
        public int Compare(AnimationInfo x, AnimationInfo y)
        {
            // Orders by hash in ascending order; two clips with equal hashes compare as equal, so
            // their relative order after sorting is not fixed.
            return (x.animationNameHash.CompareTo(y.animationNameHash));
        }
    }
}
