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

namespace Unity.Burst.Intrinsics
{
    public static class Common
    {
        public static void Pause() { }
    }
}

namespace Unity.Burst.CompilerServices
{
    public static class Hint
    {
        public static bool Likely(bool condition) => condition;
    }
}

namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type) { }
    }
}
