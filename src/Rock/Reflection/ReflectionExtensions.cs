/*
 * Builds typed delegates for reflected methods and fields. ToGetter and ToSetter each compile an
 * expression tree that takes the target as TTarget and converts it to the field's declaring type,
 * unless the field is static. ToAccessor pairs the two delegates. Compiling happens on every call,
 * while the returned delegates can be reused.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

/// <summary>Getter and setter of a member of a target.</summary>
public struct Accessor<TTarget, TValue>
{
    public Func<TTarget, TValue> Getter;
    public Action<TTarget, TValue> Setter;

    public Accessor(Func<TTarget, TValue> getter, Action<TTarget, TValue> setter)
    {
        Getter = getter;
        Setter = setter;
    }
}

/// <summary>Compiled delegates for reflected members.</summary>
public static class ReflectionExtensions
{
    /// <summary>Delegate of a static method.</summary>
    public static TDelegate ToDelegate<TDelegate>(this MethodInfo method) where TDelegate : Delegate
    {
        // No instance is bound here, so an instance method only fits a delegate whose first
        // parameter takes the instance. A mismatched signature throws ArgumentException.
        return (TDelegate)method.CreateDelegate(typeof(TDelegate));
    }

    public static Type[] GetParameterTypes(this ParameterInfo[] parameters)
    {
        var types = new Type[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
            types[i] = parameters[i].ParameterType;
        return types;
    }

    public static Func<TTarget, TValue> ToGetter<TTarget, TValue>(this FieldInfo field)
    {
        var target = Expression.Parameter(typeof(TTarget), "target");
        // For a static field the target parameter is ignored. Otherwise the cast to the declaring
        // type throws InvalidCastException at call time if the target is of another type.
        var access = Expression.Field(field.IsStatic ? null : Expression.Convert(target, field.DeclaringType), field);
        return Expression.Lambda<Func<TTarget, TValue>>(Expression.Convert(access, typeof(TValue)), target).Compile();
    }

    public static Action<TTarget, TValue> ToSetter<TTarget, TValue>(this FieldInfo field)
    {
        var target = Expression.Parameter(typeof(TTarget), "target");
        var value = Expression.Parameter(typeof(TValue), "value");
        var access = Expression.Field(field.IsStatic ? null : Expression.Convert(target, field.DeclaringType), field);
        // The value is converted to the field's type before the assignment. A readonly field makes
        // Expression.Assign throw while the tree is built.
        return Expression.Lambda<Action<TTarget, TValue>>(Expression.Assign(access, Expression.Convert(value, field.FieldType)), target, value).Compile();
    }

    public static Accessor<TTarget, TValue> ToAccessor<TTarget, TValue>(this FieldInfo field)
    {
        // Both delegates are compiled here, so a readonly field makes this throw even when only
        // the getter is wanted.
        return new Accessor<TTarget, TValue>(field.ToGetter<TTarget, TValue>(), field.ToSetter<TTarget, TValue>());
    }
}
