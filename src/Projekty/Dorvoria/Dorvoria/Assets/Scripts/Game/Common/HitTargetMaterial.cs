using UnityEngine;

/// <summary>
/// Component that states material of this object , when hit object with collider that has this component attached the hit callbacks will also be invoked for it
/// </summary>
public class HitTargetMaterial : MonoBehaviour
{
    [SerializeField]
    [NotNull]
    PhysicsMaterial m_material = null;

    public PhysicsMaterial Material => m_material;

}
