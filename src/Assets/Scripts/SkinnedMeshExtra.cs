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
            bones[i] = AnimatorExtensions.FindInHierarchy(skeleton, Bones[i]);

        renderer.sharedMesh = Mesh;
        renderer.bones = bones;
        renderer.rootBone = AnimatorExtensions.FindInHierarchy(skeleton, RootBone);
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
