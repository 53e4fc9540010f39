/// <summary>
/// Ambient zone whose validation requires a Zone component on its game object.
/// </summary>
public class LocalAmbientZone : AmbientZoneBase
{
    [Validate("LocalAmbientZone requires Zone component")]
    protected bool HasZone => TryGetComponent<Zone>(out _);
}
