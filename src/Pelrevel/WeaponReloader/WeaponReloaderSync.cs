using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Network synchronization of the ammo loaded in a weapon reloader
/// </summary>
public abstract class WeaponReloaderSync : NetworkBehaviour
{
    [NotNull] [SerializeField] private WeaponReloader m_reloader;

    /// <summary>
    /// Called on server when loaded ammo is changed
    /// </summary>
    public abstract void OnLoadedAmmoChanged(ItemDefinition ammo, int amount);

    /// <summary>
    /// Reloader is compatible only if it override SetLoadedAmmo method
    /// </summary>
    [Validate("WeaponReloader is not compatible, it must override SetLoadedAmmo method.")]
    protected bool IsCompatibleReloader => m_reloader == null || m_reloader.GetType().GetMethod("SetLoadedAmmo").DeclaringType != typeof(WeaponReloader);

    /// <summary>
    /// Affected reloader component
    /// </summary>
    public WeaponReloader Reloader => m_reloader;

    protected override void Reset()
    {
        base.Reset();
        TryGetComponent(out m_reloader);
    }
}
