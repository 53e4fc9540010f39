using UnityEngine;

// The engine's built-in assets, loaded on first use.
public static class BuiltInResources
{
    private static Mesh s_sphereMesh;

    public static Mesh SphereMesh => s_sphereMesh != null ? s_sphereMesh : s_sphereMesh = Resources.GetBuiltinResource<Mesh>("New-Sphere.fbx");
}
