// Stand-in for the Unity engine (rendering): temporary skeleton.
namespace UnityEngine
{
    public class Camera : Behaviour { }
    public class Light : Behaviour { }
    public class Renderer : Component { }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class LineRenderer : Renderer { }
    public class TrailRenderer : Renderer { }
    public class SpriteRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }
    public class Material : Object { }
    public class Shader : Object { }
    public class MaterialPropertyBlock { }
    public class Mesh : Object { }
    public class MeshFilter : Component { }
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class RenderTexture : Texture { }
    public class Sprite : Object { }
    public static class Graphics { }
    public static class GL { }
    public static class Gizmos { }
    public class ReflectionProbe : Behaviour { }
    public class CullingGroup { }
    public struct CullingGroupEvent { }
    public struct BoundingSphere { }
    public static class QualitySettings { }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, BGRA32 = 14, RGBAHalf = 17 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public static class Physics { }
    public class Collider : Component { }
    public class BoxCollider : Collider { }
    public class SphereCollider : Collider { }
    public class CapsuleCollider : Collider { }
    public class MeshCollider : Collider { }
    public class TerrainCollider : Collider { }
    public class CharacterController : Collider { }
    public class Rigidbody : Component { }
    public class Joint : Component { }
    public class CharacterJoint : Joint { }
    public struct SoftJointLimit { }
    public struct SoftJointLimitSpring { }
    public class ControllerColliderHit { }
    public struct RaycastHit { }
    public class Collision { }
    public struct ContactPoint { }
    public class PhysicsMaterial : Object { }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public struct PhysicsScene { }
    public struct RaycastCommand { }
    public struct SpherecastCommand { }
    public struct OverlapCapsuleCommand { }
    public struct QueryParameters { }
    public struct ColliderHit { }
    public class Terrain : Behaviour { }
    public class TerrainData : Object { }
    public struct TreeInstance { }
    public class TreePrototype { }
    public class DetailPrototype { }
    public enum DetailRenderMode { GrassBillboard, VertexLit, Grass }
    public class ParticleSystem : Component { }
}
namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext { }
    public class CommandBuffer { }
    public class Volume : Behaviour { }
    public class VolumeProfile : ScriptableObject { }
    public static class RenderPipelineManager { }
    public enum CameraEvent { AfterGBuffer = 3 }
    public class RTHandle { }
    public class ProfilingSampler { }
    public struct ProfilingScope { }
    public static class CommandBufferPool { }
    public static class Blitter { }
    public enum RenderQueue { AlphaTest = 2450 }
}
namespace UnityEngine.Rendering.Universal
{
    public class UniversalAdditionalCameraData : MonoBehaviour { }
    public class UniversalRenderer { }
    public class UniversalRenderPipelineAsset : ScriptableObject { }
    public class ScriptableRenderPass { }
    public struct RenderingData { }
    public class UniversalResourceData { }
    public class Bloom { }
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing }
    public enum AntialiasingQuality { Low, Medium, High }
    public enum RenderPassEvent { AfterRenderingPostProcessing = 600 }
}
namespace UnityEngine.Rendering.RenderGraphModule
{
    public class RenderGraph { }
    public struct TextureHandle { }
    public class ContextContainer { }
    public class RasterGraphContext { }
}
namespace UnityEngine.Experimental.Rendering
{
    public enum DefaultFormat { LDR, HDR }
}
