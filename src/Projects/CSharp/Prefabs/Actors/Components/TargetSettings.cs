/// <summary>
/// The settings of a target that detector evaluators read in jobs (blittable).
/// </summary>
public struct TargetSettings
{
    public int InstanceId;
    public float Priority;
    public float Radius;
    public TargetTags Flags;
    public TeamId TeamId;
    public bool IsProjectile;
}
