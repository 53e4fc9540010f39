/// <summary>A <see cref="DestroyedModuleBehaviour"/> that reads data component <typeparamref name="TData"/> of the module it replaces
/// (<see cref="DestroyedModule.IsUsingData{TData}"/>).</summary>
public interface IDestroyedModuleBehaviour<TData>
{
}
