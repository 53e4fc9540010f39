/// <summary>
/// Raised on the spider's events when it starts or finishes surfacing or going underground.
/// </summary>
public struct SpiderSurfaceStateChangeEvent
{
}
