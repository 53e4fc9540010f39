using System;

namespace UnityEngine
{
    // Switching objects of mixed kinds on and off: game objects are activated, behaviours, renderers and colliders
    // enabled, other components activate their game object. Null entries are skipped.
    public static class Extensions
    {
        public static bool GetActive(this Object obj)
        {
            switch (obj)
            {
                case GameObject go: return go.activeSelf;
                case Behaviour behaviour: return behaviour.enabled;
                case Renderer renderer: return renderer.enabled;
                case Collider collider: return collider.enabled;
                case Component component: return component.gameObject.activeSelf;
                default: return false;
            }
        }

        public static void SetActive(this Object obj, bool active)
        {
            if (obj == null)
                return;
            switch (obj)
            {
                case GameObject go: go.SetActive(active); break;
                case Behaviour behaviour: behaviour.enabled = active; break;
                case Renderer renderer: renderer.enabled = active; break;
                case Collider collider: collider.enabled = active; break;
                case Component component: component.gameObject.SetActive(active); break;
            }
        }

        // An error when the object is not in the expected state (a null entry is no error).
        public static ValidationErrors ValidateActivation(this Object obj, bool active)
        {
            if (obj == null || obj.GetActive() == active)
                return ValidationErrors.None;
            return ValidationErrors.Create($"'{obj.name}' ({obj.GetType().Name}) should be {(active ? "active" : "inactive")}");
        }

        public static void SetActive(this Object[] objects, bool active) => SetActive((ReadOnlySpan<Object>)objects, active);

        public static void SetActive(this Span<Object> objects, bool active) => SetActive((ReadOnlySpan<Object>)objects, active);

        public static void SetActive(this ReadOnlySpan<Object> objects, bool active)
        {
            foreach (var obj in objects)
                obj.SetActive(active);
        }
    }
}
