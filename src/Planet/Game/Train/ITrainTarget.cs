using UnityEngine;

/// <summary>A place a <see cref="Train"/> can travel to underground: landing sites, level links, deposits.</summary>
public interface ITrainTarget
{
    GameObject Owner { get; }
    GUID SceneId { get; }
    string Name { get; }
    /// <summary>Position on the travel map (world XZ).</summary>
    Vector2 TravelPosition { get; }

    /// <summary>Called when the train arrives at the target.</summary>
    void HandleTargetReached(Train train);
}
