// Stand-in for UnityEngine.Animations.Rigging (Animation Rigging package): constraints hold their data and bind their jobs;
// handles act on the bound Transforms directly. No rig is evaluated.
using System;

namespace UnityEngine.Animations.Rigging
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SyncSceneToStreamAttribute : Attribute { }

    public interface IAnimationJobData
    {
        bool IsValid();
        void SetDefaultValues();
    }

    /// <summary>
    /// Unlike the package's interface, which declares Get and Set on the animation stream, this one
    /// asks nothing of its implementers, and FloatProperty and Vector3Property here offer Get only.
    /// </summary>
    public interface IAnimatableProperty<T>
    {
    }

    /// <summary>
    /// The package's interface also requires a jobWeight FloatProperty, but this one adds nothing
    /// to IAnimationJob, so a job builds without declaring a weight.
    /// </summary>
    public interface IWeightedAnimationJob : IAnimationJob
    {
    }

    public struct AffineTransform
    {
        public Vector3 translation;
        public Quaternion rotation;

        public AffineTransform(Vector3 t, Quaternion r) { translation = t; rotation = r; }
        public static AffineTransform identity => new AffineTransform(Vector3.zero, Quaternion.identity);
    }

    public struct ReadWriteTransformHandle
    {
        TransformStreamHandle m_Handle;

        public static ReadWriteTransformHandle Bind(Animator animator, Transform transform) => new ReadWriteTransformHandle { m_Handle = animator.BindStreamTransform(transform) };

        public Vector3 GetPosition(AnimationStream stream) => m_Handle.GetPosition(stream);
        public Quaternion GetRotation(AnimationStream stream) => m_Handle.GetRotation(stream);
        public void SetRotation(AnimationStream stream, Quaternion rotation) => m_Handle.SetRotation(stream, rotation);
    }

    public struct ReadOnlyTransformHandle
    {
        TransformStreamHandle m_Handle;

        public static ReadOnlyTransformHandle Bind(Animator animator, Transform transform) => new ReadOnlyTransformHandle { m_Handle = animator.BindStreamTransform(transform) };

        public bool IsValid(AnimationStream stream) => m_Handle.IsValid(stream);
        public Vector3 GetPosition(AnimationStream stream) => m_Handle.GetPosition(stream);
    }

    public struct FloatProperty : IAnimatableProperty<float>
    {
        public PropertyStreamHandle value;

        public static FloatProperty Bind(Animator animator, Component component, string name) =>
            new FloatProperty { value = animator.BindStreamProperty(component.transform, component.GetType(), name) };

        public float Get(AnimationStream stream) => value.GetFloat(stream);
    }

    public struct Vector3Property : IAnimatableProperty<Vector3>
    {
        public PropertyStreamHandle x, y, z;

        public static Vector3Property Bind(Animator animator, Component component, string name)
        {
            Type type = component.GetType();
            return new Vector3Property
            {
                x = animator.BindStreamProperty(component.transform, type, name + ".x"),
                y = animator.BindStreamProperty(component.transform, type, name + ".y"),
                z = animator.BindStreamProperty(component.transform, type, name + ".z"),
            };
        }

        public Vector3 Get(AnimationStream stream) => new Vector3(x.GetFloat(stream), y.GetFloat(stream), z.GetFloat(stream));
    }

    public abstract class AnimationJobBinder<TJob, TData> where TJob : struct, IWeightedAnimationJob where TData : struct, IAnimationJobData
    {
        public abstract TJob Create(Animator animator, ref TData data, Component component);
        public abstract void Destroy(TJob job);
    }

    public class RigConstraint<TJob, TData, TBinder> : MonoBehaviour
        where TJob : struct, IWeightedAnimationJob
        where TData : struct, IAnimationJobData
        where TBinder : AnimationJobBinder<TJob, TData>, new()
    {
        [SerializeField] protected float m_Weight = 1f;
        [SerializeField] protected TData m_Data;

        protected virtual void OnValidate() => m_Weight = Mathf.Clamp01(m_Weight);
    }

    public static class ConstraintsUtils
    {
        public static string ConstructConstraintDataPropertyName(string property) => "m_Data." + property;
    }

    public static class AnimationRuntimeUtils
    {
        // Stream and scene are the same Transforms here, so what is read is already what would be written.
        public static void PassThrough(AnimationStream stream, ReadWriteTransformHandle handle) { }
    }

    public static class QuaternionExt
    {
        public static Quaternion FromToRotation(Vector3 from, Vector3 to)
        {
            float theta = Vector3.Dot(from.normalized, to.normalized);
            if (theta >= 1f) return Quaternion.identity;
            if (theta <= -1f)
            {
                Vector3 axis = Vector3.Cross(from, Vector3.right);
                if (axis.sqrMagnitude == 0f) axis = Vector3.Cross(from, Vector3.up);
                return Quaternion.AngleAxis(180f, axis);
            }
            return Quaternion.AngleAxis(Mathf.Acos(theta) * Mathf.Rad2Deg, Vector3.Cross(from, to).normalized);
        }

        public static Quaternion NormalizeSafe(Quaternion q)
        {
            float dot = Quaternion.Dot(q, q);
            if (dot <= float.Epsilon) return Quaternion.identity;
            float inv = 1f / Mathf.Sqrt(dot);
            return new Quaternion(q.x * inv, q.y * inv, q.z * inv, q.w * inv);
        }
    }
}
