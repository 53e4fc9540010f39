using UnityEngine;

namespace Rock.Unity.Culling
{
    /// <summary>
    /// A behaviour told by the culling system when it comes into or goes out of range of the observer.
    /// </summary>
    public abstract class CulledBehaviour : MonoBehaviour
    {
        public abstract void OnVisibilityChanged(bool isVisible);
    }
}
