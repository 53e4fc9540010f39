/*
 * Every frame, asks the global InputBindingFormatter for the layout of the configured device type
 * and shows its picture. It also shows the layout's lines picture when a lines image is assigned.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class OptionsBindingLayoutImage : MonoBehaviour {
    [NotNull, SerializeField] Image m_layoutImage = default;
    [SerializeField] Image m_linesImage = default;
    [SerializeField] InputBindingDefinitionCollection.DeviceType m_layoutImageType = InputBindingDefinitionCollection.DeviceType.Gamepad;

    void Update() {
        InputBindingDefinition definition = GlobalConfig<InputBindingFormatter>.Value.GetLayout(m_layoutImageType);
        m_layoutImage.overrideSprite = definition.Image;
        if (m_linesImage != null) {
            m_linesImage.overrideSprite = definition.LinesImage;    
        }
    }
}
