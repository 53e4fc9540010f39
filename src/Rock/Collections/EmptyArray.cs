// One shared empty array per element type.
public static class EmptyArray<T>
{
    public static readonly T[] Value = new T[0];
}
