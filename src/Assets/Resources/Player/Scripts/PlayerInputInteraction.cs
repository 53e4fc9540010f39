/*
 * Holds inspector-assigned input action references for interacting, firing, reloading and
 * switching ammo, with no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class PlayerInputInteraction : MonoBehaviour {
    public InputActionReference Interact;
    public InputActionReference Fire;
    public InputActionReference AltFire;
    public InputActionReference Reload;
    public InputActionReference SwitchAmmo;
}
