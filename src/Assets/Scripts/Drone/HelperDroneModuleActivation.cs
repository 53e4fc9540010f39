/*
 * Turns scene objects on or off according to the state of the drone held by a module. Whenever the
 * module raises DroneStateChanged, each element's object is set active only when its state mask
 * includes the drone's current state. A missing drone is tested as state byte.MaxValue, so an
 * element can react to "no drone".
 */
using System;
using UnityEngine;

public class HelperDroneModuleActivation : MonoBehaviour {
    [Serializable]
    public struct Element {
        [EnumMask(typeof(HelperDroneState))]
        public uint DroneStates;
        [NotNull]
        public UnityEngine.Object Object;
    }

    [NotNull, SerializeField]
    private HelperDroneModule m_module;
    [SerializeField]
    private Element[] m_elements = EmptyArray<Element>.Value;

    private Action<HelperDrone> m_droneStateChanged;

    private void Awake() {
        // One delegate is created up front, so enable and disable add and remove the same instance
        // without allocating a new one.
        m_droneStateChanged = OnDroneStateChanged;
    }

    private void OnEnable() {
        m_module.DroneStateChanged += m_droneStateChanged;
    }

    private void OnDisable() {
        m_module.DroneStateChanged -= m_droneStateChanged;
    }

    private void OnDroneStateChanged(HelperDrone helperDrone) {
        // The value byte.MaxValue stands in when the module has no drone.
        var state = helperDrone != null ? helperDrone.CurrentState : (HelperDroneState)byte.MaxValue;

        foreach (var element in m_elements) {
            var states = new EnumMask<HelperDroneState>(element.DroneStates);
            element.Object.SetActive(states.IsSet(state));
        }
    }
}
