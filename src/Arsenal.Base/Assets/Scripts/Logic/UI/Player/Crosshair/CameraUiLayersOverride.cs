/*
 * Obsolete placeholder keeping a serialized layer field; any reference to it in code fails to
 * compile.
 */
using System;
using UnityEngine;

[Obsolete("Component is obsolete, use UiLayerSwitch", true)]
public class CameraUiLayersOverride : MonoBehaviour
{
    [SerializeField]
    private UiLayer m_layers = default;
}
