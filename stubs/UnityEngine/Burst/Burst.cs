// Stand-in for Unity.Burst and AOT: attributes are plain metadata; a "compiled" function pointer calls the managed delegate.
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Assembly)]
    public sealed class BurstCompileAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Struct | AttributeTargets.Method)]
    public sealed class NoAliasAttribute : Attribute { }

    public struct FunctionPointer<T>
    {
        readonly T m_Delegate;
        public FunctionPointer(T function) { m_Delegate = function; }
        public T Invoke => m_Delegate;
    }

    public static class BurstCompiler
    {
        public static FunctionPointer<T> CompileFunctionPointer<T>(T delegateMethod) where T : class => new FunctionPointer<T>(delegateMethod);
    }
}

// Unity.Burst.Intrinsics and Unity.Burst.CompilerServices: imported by Turret, TargetTransform and DecalResourceExtensions,
// which take nothing from them; internal markers hold them.
namespace Unity.Burst.Intrinsics { internal static class NamespaceMarker { } }
namespace Unity.Burst.CompilerServices { internal static class NamespaceMarker { } }

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
