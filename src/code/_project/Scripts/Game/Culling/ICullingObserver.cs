using Unity.Mathematics;

namespace Rock.Unity.Culling
{
    /// <summary>
    /// Where culled behaviours are seen from (e.g. the active camera); no position means nothing changes.
    /// </summary>
    public interface ICullingObserver
    {
        void Initialize();
        bool TryGetPosition(out float3 observer);
    }
}
