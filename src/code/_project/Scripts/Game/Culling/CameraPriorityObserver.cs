using Rock.Unity.Culling;
using Unity.Mathematics;

/// <summary>
/// This observer is at the position of the active camera.
/// <para>Use this for sounds, etc.</para>
/// </summary>
public struct CameraPriorityObserver : ICullingObserver
{
    public void Initialize()
    {
    }

    public bool TryGetPosition(out float3 observer)
    {
        var active = CameraPriority.Active;
        if (active != null)
        {
            observer = active.transform.position;
            return true;
        }

        observer = default;
        return false;
    }
}
