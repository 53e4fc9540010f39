/*
 * Keeps a magazine that refills to m_ammoCapacity at the end of every reload without taking
 * anything from the inventory. The single AmmoDefinition serves as both ammo type and stats
 * source.
 */
using System;
using System.Text;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Weapon reloader with infinite ammo, fill automatically at reload
/// </summary>
public class WeaponReloaderInfinite : WeaponReloader
{
    /// <summary>
    /// Unsafe.As in Ammunition treats this field as an ItemDefinition to build a one-element span
    /// over it; AmmoDefinition converts to ItemDefinition, as LoadedAmmoItem shows.
    /// </summary>
    [NotNull] [SerializeField] private AmmoDefinition m_definition;
    [SerializeField] private int m_ammoCapacity = 1;
    [SerializeField] private float m_reloadTime;
    [SerializeField] private string m_ammoDisplayFormat = "{0} <size=72%>/ ∞</size>";

    /// <summary>
    /// Not serialized and starts at 0, so shots fail until a reload or SetLoadedAmmo sets it.
    /// </summary>
    private int m_loadedAmmoAmount;

    #region Properties

    /// <inheritdoc />
    public override ReadOnlySpan<ItemDefinition> Ammunition => ArrayUtility.CreateReadOnlySpan(ref Unsafe.As<AmmoDefinition, ItemDefinition>(ref m_definition));

    /// <inheritdoc />
    public override int AmmoCapacity => m_ammoCapacity;

    /// <inheritdoc />
    public override int LoadedAmmoAmount => m_loadedAmmoAmount;

    /// <inheritdoc />
    public override ItemDefinition LoadedAmmoItem => m_definition;
    
    /// <inheritdoc />
    public override float ReloadDuration => Mathf.Max(m_reloadTime, 0.001f);

    #endregion

    #region Unity Callbacks

    private void OnDisable()
    {
        m_reloadCooldown = 0f;
    }
    
    private void Update()
    {
        // The countdown only advances where this object has authority or on the server.
        if (netIdentity.hasAuthority || NetworkServer.active)
            UpdateReload(Time.deltaTime);
    }

    #endregion

    #region Infinite Reloader Methods

    /// <inheritdoc />
    public override bool ConsumeAmmo(int amountToConsume)
    {
        if (m_loadedAmmoAmount >= amountToConsume)
        {
            m_loadedAmmoAmount -= amountToConsume;
            // An empty magazine re-enables the component so Update runs again.
            if (m_loadedAmmoAmount == 0)
                enabled = true;
            return true;
        }
        return false;
    }

    /// <inheritdoc />
    protected override void GetLoadedAmmo(out AmmoStats ammoStats)
    {
        ammoStats = m_definition.AmmoStats;
    }

    #endregion

    #region IAmmoProvider Methods

    /// <inheritdoc />
    public override void GetAmmoDisplay(out ItemDefinition ammo, StringBuilder result)
    {
        ammo = m_definition;
        // Only the loaded count fills the format; the default format shows a fixed infinity sign
        // for the reserve.
        result.ConcatFormat(m_ammoDisplayFormat, Format.Multiples(m_loadedAmmoAmount));
    }
    
    /// <inheritdoc />
    public override bool Reload()
    {
        // Allowed whenever the magazine is below capacity; no inventory check is made.
        if (!IsReloading && Weapon.Trigger.CanReload && m_loadedAmmoAmount < AmmoCapacity)
        {
            Weapon.NotifyReload(LoadedAmmo);
            StartReload();
            return true;
        }
        return false;
    }

    /// <inheritdoc />
    protected override void OnReloadFinished()
    {
        // A partial magazine is topped straight up to capacity.
        m_loadedAmmoAmount = m_ammoCapacity;
    }
    
    // Ammo can't be changed
    public override bool SwitchAmmo(bool forward) => false;
    public override void SetLoadedAmmo(ItemDefinition ammo, int amount)
    {
        // The item argument is ignored; only the count is stored.
        m_loadedAmmoAmount = amount;
    }

    #endregion
}
