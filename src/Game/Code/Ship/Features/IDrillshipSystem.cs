/// <summary>A module which registers itself in its drillship's system of its type (<see cref="Drillship.GetSystem{T}"/>).</summary>
public interface IDrillshipSystem
{
}
