/*
 * Turns a train's power plant on and off depending on the cell material the train last travelled
 * over, and sets the plant's output to the sum of registered modules. Standing on a generating
 * material refills a countdown each frame. Off that material, the countdown drains by frame time,
 * and when it reaches zero the plant is disabled. Each enable or disable is passed to every
 * registered module through SetPowered. Registering or unregistering a module recomputes the
 * plant's EnergyPerSecond and the runtime's nominal production. Only the countdown, as a 0–1
 * phase, is saved and loaded.
 */
using UnityEngine;

/// <summary>
/// Implements power plant logic for HeatRibsModule power provider.
/// </summary>
public class HeatRibsSystem : MonoBehaviour, IRunning, IPersistentBehaviour<DataHeatRibsSystem>
{
    //================================================================================
    // Serialized Fields
    //================================================================================

    [SerializeField] [NotNull] Train m_train;
    [SerializeField] [NotNull] TrainRuntime m_runtime;

    [Tooltip("Powerplant that this system enables or disables")]
    [SerializeField] [NotNull] PowerPlant m_powerPlant;

    /// <summary>
    /// Grace period after leaving a generating material; m_countdownRemaining is kept between 0 and
    /// this value.
    /// </summary>
    [Tooltip("How long does it take for the system to stop generating energy when below the threshold temperature")]
    [SerializeField] float m_countdownSeconds = 10.0f;

    [Tooltip("Which materials generate energy")]
    [SerializeField] CellMaterial[] m_generatingMaterials;

    //================================================================================
    // Private Fields
    //================================================================================

    float m_countdownRemaining;

    /// <summary>
    /// Sum of EnergyOutput over registered modules; it is also written into the power plant's
    /// EnergyPerSecond.
    /// </summary>
    float m_maxEnergyOutput = 0f;

    //================================================================================
    // Properties
    //================================================================================

    public Train ParentTrain => m_train;

    public TrainRuntime Runtime => m_runtime;

    /// <summary>
    /// For example, 4 seconds remaining of 10 gives a phase of 0.4.
    /// </summary>
    [Display(40)]
    public float MaxEnergyOutput => m_maxEnergyOutput;

    /// <summary>Value between 1 and 0 indicating the state of the countdown. 1 means countdown is at the beginning, 0 means it elapsed</summary>
    [Display(43)]
    [Tooltip("Value between 1 and 0 indicating the state of the countdown. 1 means countdown is at the beginning, 0 means it elapsed")]
    public float CountdownPhase => m_countdownRemaining / m_countdownSeconds;

    public bool IsRunning { get; set; }

    //================================================================================
    // Unity Methods
    //================================================================================

    void Reset()
    {
        // Editor reset finds the train and runtime on a parent object.
        m_train = GetComponentInParent<Train>();
        m_runtime = GetComponentInParent<TrainRuntime>();
    }

    void OnEnable()
    {
        // Recomputes output so the plant and runtime reflect the modules already registered.
        UpdateEnergyOutput();
    }

    void OnDisable()
    {
        // Zeroing the countdown disables the plant and unpowers every registered module.
        SetCountdown(0.0f);
    }

    void Update()
    {
        // Material the train last travelled over, checked every frame against the generating list.
        CellMaterial currentMaterial = m_train.Travel.LastMaterial;

        // Standing on a generating material keeps the countdown full, and so keeps the plant
        // enabled.
        if (m_generatingMaterials != null && ArrayHelper.Contains(m_generatingMaterials, currentMaterial))
        {
            SetCountdown(m_countdownSeconds);
            return;
        }

        if (m_countdownRemaining > 0.0f)
        {
            // Drains by frame time. With 0.01 s left and a 0.016 s frame, the value goes to
            // -0.006, which SetCountdown clamps to 0 and uses to disable the plant.
            SetCountdown(m_countdownRemaining - Time.deltaTime);
        }
    }

    //================================================================================
    // Heatribs methods
    //================================================================================
    void UpdateEnergyOutput()
    {
        // The total is rebuilt from zero each time, so adding or removing a module changes it by
        // exactly that module's output.
        m_maxEnergyOutput = 0;
        foreach (var module in m_registeredModules)
            m_maxEnergyOutput += module.EnergyOutput;

        m_powerPlant.EnergyPerSecond = m_maxEnergyOutput;
        // Tells the runtime to refresh its production figures after EnergyPerSecond changes.
        m_runtime.UpdateNominalProduction();
    }

    void SetCountdown(float seconds)
    {
        // Any non-positive value is clamped to zero and treated as elapsed.
        if (seconds > 0.0f)
        {
            m_countdownRemaining = seconds;
            SetPowerPlantEnabled(true);
        }
        else
        {
            m_countdownRemaining = 0.0f;
            SetPowerPlantEnabled(false);
        }
    }

    void SetPowerPlantEnabled(bool newEnableState)
    {
        // Update calls SetCountdown every frame, so this change check keeps modules from getting
        // SetPowered on every frame and limits it to real transitions.
        if (newEnableState != m_powerPlant.enabled)
        {
            m_powerPlant.enabled = newEnableState;

            foreach (var module in m_registeredModules)
                module.SetPowered(newEnableState);
        }
    }

    //================================================================================
    // Heatribs API
    //================================================================================

    public void RegisterHeatRibs(HeatRibsModule module)
    {
        // A new module would miss the current state, because modules are only notified on
        // transitions; the check below sends it explicitly.
        m_registeredModules.Add(module);

        UpdateEnergyOutput();

        //Register the current state to new module. This will enable the new module if powerplant is active.
        if (m_powerPlant.enabled)
            module.SetPowered(true);
    }

    public void UnregisterHeatRibs(HeatRibsModule module)
    {
        // Removal from the list happens first, so the transition loop in SetPowerPlantEnabled no
        // longer reaches this module.
        m_registeredModules.Remove(module);

        UpdateEnergyOutput();

        //Power down the removed module if powerplant is active.
        if (m_powerPlant.enabled)
            module.SetPowered(false);
    }

    //================================================================================
    // Persistence methods
    //================================================================================

    void IPersistentBehaviour<DataHeatRibsSystem>.Load(DataHeatRibsSystem data)
    {
        //Load the values and if the powerplant is running, the heatribs will start running on respective objects on Update.
        m_countdownRemaining = data.CountdownPhase * m_countdownSeconds;
    }

    void IPersistentBehaviourBase<DataHeatRibsSystem>.Save(DataHeatRibsSystem data)
    {
        //No need to save activeState as it is updated on Update based.
        data.CountdownPhase = m_countdownRemaining / m_countdownSeconds;
    }

    //================================================================================
    // Lists
    //================================================================================

    System.Collections.Generic.List<HeatRibsModule> m_registeredModules = new System.Collections.Generic.List<HeatRibsModule>();
}
