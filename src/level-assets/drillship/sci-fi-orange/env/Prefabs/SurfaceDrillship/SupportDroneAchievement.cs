/*
 * Completes the support-drones achievement once enough of the drillship's delivery drone modules
 * have drones in the Working state. While enabled, it follows the drillship's delivery drone
 * system and attaches a drone-state handler to each module as modules are added, detaching it when
 * they are removed. Every drone change into Working triggers a full recount over the system's
 * modules. Once the achievement is complete, the component disables itself.
 */
using System;
using UnityEngine;

public class SupportDroneAchievement : MonoBehaviour
{
    [NotNull] [SerializeField] private Drillship m_drillship;

    private DrillshipSystem<DeliveryDroneModule> m_system;
    private EventHandler<DrillshipSystemChanged<DeliveryDroneModule>> m_drillshipSystemChangedHandler;
    private Action<HelperDrone> m_helperDroneStateChanged;

    private void Awake()
    {
        // Delegates are created once, so every subscribe and unsubscribe reuses the same instance
        // instead of allocating a new one.
        m_drillshipSystemChangedHandler = ModuleChanged;
        m_system = m_drillship.GetSystem<DeliveryDroneModule>();
        m_helperDroneStateChanged = HelperDroneStateChanged;
    }

    private void OnEnable()
    {
        // An achievement that is already done, or done right now, disables the component without
        // subscribing.
        if (Achievements.SupportDronesDeployed.IsCompleted || CheckAchievementCompletion())
        {
            enabled = false;
        }
        else
        {
            m_system.Subscribe(m_drillshipSystemChangedHandler, true);
        }
    }

    private void OnDisable()
    {
        m_system.Unsubscribe(m_drillshipSystemChangedHandler, true);
    }

    private void ModuleChanged(DrillshipSystemChanged<DeliveryDroneModule> eventArgs)
    {
        // Added and removed events are paired, so each module carries the handler only while it
        // belongs to the system.
        if (eventArgs.Added)
        {
            eventArgs.Module.Module.DroneStateChanged += m_helperDroneStateChanged;
        }
        else
        {
            eventArgs.Module.Module.DroneStateChanged -= m_helperDroneStateChanged;
        }
    }

    private void HelperDroneStateChanged(HelperDrone helperDrone)
    {
        // Only a change into Working can raise the count, so other states skip the recount.
        if (helperDrone != null && helperDrone.CurrentState == HelperDroneState.Working)
        {
            if (CheckAchievementCompletion())
            {
                enabled = false;
            }
        }
    }

    private bool CheckAchievementCompletion()
    {
        var counter = 0;
        foreach (var module in m_system.Modules)
        {
            if (module.Module.Drone != null && module.Module.Drone.CurrentState == HelperDroneState.Working)
            {
                counter++;
            }
        }

        // Example: with a required amount of 3 and two working drones this returns false, and the
        // component stays enabled.
        if (counter >= Achievements.SupportDronesDeployedAmount)
        {
            Achievements.SupportDronesDeployed.SetCompleted();
            return true;
        }

        return false;
    }
}
