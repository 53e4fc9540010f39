// Stand-in for the Unity engine (Camera, Light, ReflectionProbe, CullingGroup, BoundingSphere): cameras hold their settings
// and project points with a simple pinhole model from their transform and fieldOfView; nothing is rendered.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreRender, onPostRender;

        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        private Matrix4x4? m_worldToCamera;
        private float? m_aspect;
        internal readonly List<(CameraEvent, CommandBuffer)> m_commandBuffers = new List<(CameraEvent, CommandBuffer)>();

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int targetDisplay { get; set; }
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect { get => m_aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); set => m_aspect = value; }

        public Matrix4x4 worldToCameraMatrix
        {
            get => m_worldToCamera ?? Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;
            set => m_worldToCamera = value;
        }

        public void ResetWorldToCameraMatrix() => m_worldToCamera = null;
        /// <summary>
        /// Empty in this stub: nothing is drawn, the added command buffers never run, and
        /// onPreRender and onPostRender are never invoked. Unity fires them around each render.
        /// </summary>
        public void Render() { }
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) => m_commandBuffers.Add((evt, buffer));
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) => m_commandBuffers.Remove((evt, buffer));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Mathf.Abs(p.z) > 1e-6f ? p.z : 1e-6f;
            return new Vector3((p.x / (z * t * aspect) * 0.5f + 0.5f) * pixelWidth, (p.y / (z * t) * 0.5f + 0.5f) * pixelHeight, p.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((position.x / pixelWidth * 2f - 1f) * t * aspect, (position.y / pixelHeight * 2f - 1f) * t, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir.normalized);
        }
    }

    [Flags] public enum DepthTextureMode { Depth = 1, MotionVectors = 4 }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public class ReflectionProbe : Behaviour
    {
        public float intensity { get; set; } = 1f;
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;
        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
    }

    public struct CullingGroupEvent
    {
        public int currentDistance { get; internal set; }
        public int previousDistance { get; internal set; }
    }

    /// <summary>
    /// onStateChanged is never raised here, because nothing checks the spheres against targetCamera
    /// or the distance reference point. Unity raises it when a sphere's visibility or distance band
    /// changes.
    /// </summary>
    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);
        public StateChanged onStateChanged { get; set; }
        public bool enabled { get; set; } = true;
        public Camera targetCamera { get; set; }
        internal BoundingSphere[] m_spheres;
        internal int m_count;
        internal float[] m_distances;
        internal Transform m_reference;

        public void SetBoundingSpheres(BoundingSphere[] array) => m_spheres = array;
        public void SetBoundingSphereCount(int count) => m_count = count;
        public void SetBoundingDistances(float[] distances) => m_distances = distances;
        public void SetDistanceReferencePoint(Transform transform) => m_reference = transform;
        public void Dispose() { m_spheres = null; onStateChanged = null; }
    }
}
