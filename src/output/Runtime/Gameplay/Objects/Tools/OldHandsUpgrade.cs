/// <summary>
/// Tools made before the first person hands had a root of their own: the hands follow the first person pivot and
/// hold the tool where its third person placement does.
/// </summary>
public static class OldHandsUpgrade
{
    public static void UpgradeWeaponHierarchy(ToolFirstPersonPlacement placement)
    {
        placement.HandsRoot = placement.FirstPersonPivot != null ? placement.FirstPersonPivot : placement.Tool.transform;
        var thirdPerson = placement.Tool.GetComponentInChildren<ToolThirdPersonPlacement>(true);
        if (thirdPerson != null)
        {
            placement.LeftHandTarget = thirdPerson.LeftHandIK;
            placement.RightHandTarget = thirdPerson.RightHandIK;
            placement.LeftElbowHint = thirdPerson.LeftElbowIK;
        }
    }
}
