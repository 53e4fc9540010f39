using System;

public static class DelegateExtensions
{
    /// <summary>Invokes the event's handlers, if it has any.</summary>
    public static void Raise(this Action action) => action?.Invoke();
}
