using System;
using UnityEngine;

/// <summary>
/// A skinned mesh with the names of its bones, bound to the skeleton under an animator when applied.
/// </summary>
[Serializable]
public struct SkinnedMeshData
{
    public Mesh Mesh;
    public string RootBone;
    public string[] Bones;

    public void ApplyTo(SkinnedMeshRenderer renderer, Animator animator)
    {
        var skeleton = animator.transform;
        var bones = new Transform[Bones?.Length ?? 0];
        for (int i = 0; i < bones.Length; i++)
            bones[i] = Find(skeleton, Bones[i]);

        renderer.sharedMesh = Mesh;
        renderer.bones = bones;
        renderer.rootBone = Find(skeleton, RootBone);
    }

    private static Transform Find(Transform root, string name)
    {
        if (root.name == name)
            return root;
        for (int i = 0; i < root.childCount; i++)
        {
            var found = Find(root.GetChild(i), name);
            if (found != null)
                return found;
        }
        return null;
    }
}

/// <summary>
/// A skinned mesh (character, hands or armour) with its materials.
/// </summary>
[Serializable]
public struct SkinnedMeshExtra
{
    public SkinnedMeshData Skin;
    public Material[] Materials;

    public void ApplyTo(SkinnedMeshRenderer renderer, Animator animator)
    {
        Skin.ApplyTo(renderer, animator);
        renderer.sharedMaterials = Materials;
    }
}
