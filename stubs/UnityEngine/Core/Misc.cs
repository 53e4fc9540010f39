// Stand-in for the Unity engine (LazyLoadReference, HashUtilities, AudioSettings, UISystemProfilerApi, UnityEngine.Device,
// UnityEngine.Pool and the small enums of UnityEngine that no other part of the stand-in owns).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Serializable]
    public struct LazyLoadReference<T> where T : Object
    {
        [SerializeField] private T m_Asset;
        public T asset { get => m_Asset; set => m_Asset = value; }
    }

    public static class HashUtilities
    {
        public static void ComputeHash128(byte[] value, ref Hash128 hash) => hash = Hash128.Compute(value);
    }

    public sealed class AudioSettings
    {
        public static double dspTime => Time.unscaledTimeAsDouble;
    }

    public static class UISystemProfilerApi
    {
        public static void AddMarker(string name, Object obj) { }
    }

    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum AvatarIKHint { LeftKnee = 0, RightKnee = 1, LeftElbow = 2, RightElbow = 3 }
}

namespace UnityEngine.Device
{
    public static class Application
    {
    }
}

namespace UnityEngine.Pool
{
    public static class ListPool<T>
    {
    }
}
