/*
 * Groups four float stream handles into one quaternion property for animation jobs that read or
 * write an AnimationStream. Bind attaches to a component property through four names ending in
 * ".x", ".y", ".z" and ".w". BindCustom instead creates four custom float stream properties under
 * those names. Get and Set then read or write all four components together.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Animations.Rigging;

public struct QuaternionProperty : IAnimatableProperty<Quaternion>
{
    public PropertyStreamHandle x;
    public PropertyStreamHandle y;
    public PropertyStreamHandle z;
    public PropertyStreamHandle w;

    public static QuaternionProperty Bind(Animator animator, Component component, string name)
    {
        // The component's runtime type is used, so the property is looked up on the concrete
        // component class.
        System.Type type = component.GetType();

        return new QuaternionProperty
        {
            x = animator.BindStreamProperty(component.transform, type, name + ".x"),
            y = animator.BindStreamProperty(component.transform, type, name + ".y"),
            z = animator.BindStreamProperty(component.transform, type, name + ".z"),
            w = animator.BindStreamProperty(component.transform, type, name + ".w"),
        };
    }

    public static QuaternionProperty BindCustom(Animator animator, string name)
    {
        return new QuaternionProperty
        {
            x = animator.BindCustomStreamProperty(name + ".x", CustomStreamPropertyType.Float),
            y = animator.BindCustomStreamProperty(name + ".y", CustomStreamPropertyType.Float),
            z = animator.BindCustomStreamProperty(name + ".z", CustomStreamPropertyType.Float),
            w = animator.BindCustomStreamProperty(name + ".w", CustomStreamPropertyType.Float),
        };
    }

    public Quaternion Get(AnimationStream stream)
    {
        // The four floats are returned as stored, without normalization.
        return new Quaternion(x.GetFloat(stream), y.GetFloat(stream), z.GetFloat(stream), w.GetFloat(stream));
    }

    public void Set(AnimationStream stream, Quaternion value)
    {
        // Each component is written separately, so a job must call Set with the whole quaternion
        // to keep all four in step.
        x.SetFloat(stream, value.x);
        y.SetFloat(stream, value.y);
        z.SetFloat(stream, value.z);
        w.SetFloat(stream, value.w);
    }
}
