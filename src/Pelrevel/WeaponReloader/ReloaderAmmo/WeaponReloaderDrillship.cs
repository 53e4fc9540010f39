/*
 * Gives the weapon an internal energy magazine refilled from a TrainRuntime component reached
 * through the user's inventory. Each shot costs m_energyPerShot energy. Reload pays the whole
 * missing amount to the runtime up front with ConsumeOneShot and keeps it in m_reloadEnergyAmount;
 * OnReloadFinished adds it once the inherited countdown ends. Only the loaded energy is saved and
 * restored through the persistence interface.
 */
using System;
using System.Text;
using UnityEngine;

/// <summary>
/// Weapon reloader using Drillship energy reloader
/// </summary>
public class WeaponReloaderDrillshipEnergy : WeaponReloader, IPersistentBehaviour<DataWeaponReloaderDrillshipEnergy>
{
    [Tooltip("Energy capacity of the weapon")]
    [SerializeField] private int m_energyCapacity = 50;
    [Tooltip("Energy used per shot")]
    [SerializeField] private int m_energyPerShot = 2;
    [SerializeField] private float m_reloadTime = 1f;
    [SerializeField] private string m_ammoDisplayFormat =  "{0} <size=72%>/ {1}</size>";
    [SerializeField] private AmmoStats m_stats = AmmoStats.Default;

    /// <summary>
    /// Energy in the magazine, between 0 and m_energyCapacity after a reload.
    /// </summary>
    private int m_energyAmount;
    /// <summary>
    /// Energy already paid to the runtime and waiting to be added when the reload finishes.
    /// </summary>
    private int m_reloadEnergyAmount;
    
    private TrainRuntime m_runtime;

    #region Properties

    /// <summary>
    /// Energy consumed per shot
    /// </summary>
    public int EnergyPerShot
    {
        get => m_energyPerShot;
        set
        {
            // After the change, a magazine that can no longer pay for one shot requests a reload.
            m_energyPerShot = value;

            // Reload when energy per shot is increased and current loaded ammo is not enough
            if (m_energyAmount < m_energyPerShot)
                Reload();
        }
    }

    /// <inheritdoc />
    public override ReadOnlySpan<ItemDefinition> Ammunition => ArrayUtility.CreateReadOnlySpan(ref m_stats.Item);

    /// <inheritdoc />
    public override int AmmoCapacity => m_energyCapacity;

    /// <inheritdoc />
    public override int LoadedAmmoAmount => m_energyAmount;

    /// <inheritdoc />
    public override ItemDefinition LoadedAmmoItem => m_stats.Item;
    
    /// <inheritdoc />
    public override float ReloadDuration => Mathf.Max(m_reloadTime, 0.001f);

    #endregion

    #region Unity Callbacks

    private void Update()
    {
        UpdateReload(Time.deltaTime, m_energyPerShot - 1);
    }

    #endregion

    #region Drillship Energy Reloader Methods

    /// <inheritdoc />
    public override bool ConsumeAmmo(int amountToConsume)
    {
        // Shots are turned into energy: one shot at 2 per shot costs 2, so 50 drops to 48.
        amountToConsume *= m_energyPerShot;
        if (m_energyAmount >= amountToConsume)
        {
            m_energyAmount -= amountToConsume;
            // The component is re-enabled when the remainder cannot cover another call of the same
            // size, or when this call fails.
            if (m_energyAmount < amountToConsume)
                enabled = true;
            return true;
        }
        enabled = true;
        return false;
    }

    /// <inheritdoc />
    protected override void GetLoadedAmmo(out AmmoStats ammoStats)
    {
        ammoStats = m_stats;
    }

    #endregion

    #region IAmmoProvider Methods

    /// <inheritdoc />
    public override void GetAmmoDisplay(out ItemDefinition ammo, StringBuilder result)
    {
        ammo = m_stats.Item;
        // {1} is the runtime's energy truncated to a whole number, or 0 when no runtime is found.
        float energy = UserInventory.TryCacheComponentSafe(ref m_runtime) ? m_runtime.Energy : 0f;
        result.ConcatFormat(m_ammoDisplayFormat, Format.Multiples(m_energyAmount), Format.Multiples((int)energy));
    }
    
    /// <inheritdoc />
    public override bool Reload()
    {
        // The full refill cost, e.g. 50 capacity with 12 loaded costs 38; nothing happens at full
        // or if the runtime cannot pay it all.
        int costToFill = m_energyCapacity - m_energyAmount;
        if (!IsReloading && Weapon.Trigger.CanReload && costToFill > 0 && UserInventory.TryCacheComponentSafe(ref m_runtime) && m_runtime.ConsumeOneShot(costToFill))
        {
            Weapon.NotifyReload(LoadedAmmo);
            m_reloadEnergyAmount = costToFill;
            StartReload();
            return true;
        }
        return false;
    }

    /// <inheritdoc />
    protected override void OnReloadFinished()
    {
        // The cap keeps the magazine at capacity even if the energy changed during the countdown.
        m_energyAmount = Mathf.Min(m_energyAmount + m_reloadEnergyAmount, m_energyCapacity);
        m_reloadEnergyAmount = 0;
    }
    
    // Ammo can't be changed in any case
    public override bool SwitchAmmo(bool forward) => false;

    #endregion

    #region Persistency

    void IPersistentBehaviourBase<DataWeaponReloaderDrillshipEnergy>.Save(DataWeaponReloaderDrillshipEnergy data)
    {
        // Only the loaded energy is stored; m_reloadEnergyAmount is not.
        data.LoadedEnergy = m_energyAmount;
    }

    void IPersistentBehaviour<DataWeaponReloaderDrillshipEnergy>.Load(DataWeaponReloaderDrillshipEnergy data)
    {
        m_energyAmount = data.LoadedEnergy;
    }

    #endregion
}
