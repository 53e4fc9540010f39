/*
 * Skin asset pairing a humanoid Avatar, a skeleton prefab and mesh data. Both validations pass
 * while a field is unset, and the hierarchy check also passes for non-humanoid avatars. Setting
 * FixSkeletonPrefab searches the prefab's transform and its root for the avatar's hips hierarchy.
 * If one is found, it records undo and replaces SkeletonPrefab with that hips object.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Skin")]
public class CharacterSkinDefinition : Definition
{
    [NotNull] public Avatar Avatar;
    [NotNull] public GameObject SkeletonPrefab;
    public SkinnedMeshExtra Mesh;

    [Validate("Avatar must be humanoid")]
    protected bool ValidateIsHuman => Avatar == null || Avatar.isHuman;
    [Validate("SkeletonPrefab hierarchy does not match Avatar")]
    protected bool ValidateHierarchy => SkeletonPrefab == null || Avatar == null ||
                                        Avatar.isHuman == false ||
                                        Avatar.ValidateHumanoidHierarchy(SkeletonPrefab);

    [Button]
    protected bool FixSkeletonPrefab
    {
        get => !ValidateHierarchy;
        set => TryFixSkeletonPrefab();
    }

    private void TryFixSkeletonPrefab()
    {
        if (Avatar.TryFindHipsHierarchy(new Transform[]
            {
                SkeletonPrefab.transform,
                SkeletonPrefab.transform.root
            }, out Transform hips))
        {
            EditorUtils.RecordUndo(this, "Fix SkeletonPrefab");
            SkeletonPrefab = hips.gameObject;
        }
    }
}
