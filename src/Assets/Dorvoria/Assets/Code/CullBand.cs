/// <summary>
/// Distance band of a <see cref="CullDistanceBehaviour"/>: it is enabled while its <see cref="CullSphere"/> is within that band of the camera.
/// </summary>
public enum CullBand
{
    Distance0,
    Distance20,
    Distance50,
    Distance100,
    Unlimited,
}
