/*
 * Shows a grid module's icon in a UI block whose width scales with the module's ModuleCount, and
 * switches to a red-tinted destroyed look with a label when the view reports a destroyed module.
 * The look is set once in OnEnable from the inherited Module view, and the label is hidden again
 * in OnDisable.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;

public class ModuleBlockBasicUi : ModuleBlockUi
{
	private const int m_scaleModuleWidth = 150;

	[UnityEngine.SerializeField]
	private Color m_destroyedModuleColor = Color.red;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private Image m_icon;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private LayoutElement m_layoutElement;

	[NotNullAttribute]
	[UnityEngine.SerializeField]
	private GameObject m_destroyedText;

	protected override void Reset()
	{
		base.Reset();
		TryGetComponent<Image>(out m_icon);
	}

	private void OnEnable()
	{
		// Width grows linearly at 150 per count, so a ModuleCount of 3 gives a preferred width of
		// 450.
		m_layoutElement.preferredWidth = 150 * Module.Module.ModuleCount;
		if ((bool)Module.DestroyedModule)
		{
			// Uses the icon of the original item's prefab when one resolves; otherwise the
			// override sprite is cleared, so the Image falls back to its own sprite.
			m_icon.overrideSprite = (Module.DestroyedModule.Original.TryGetPrefab<ItemObject>(out var result) ? result.Icon : null);
			m_destroyedText.SetActive(value: true);
			m_icon.color = m_destroyedModuleColor;
		}
		else
		{
			m_icon.overrideSprite = Module.Module.Icon;
			// Resetting the tint means a block enabled again after showing a destroyed module does
			// not stay red.
			m_icon.color = Color.white;
		}
	}

	private void OnDisable()
	{
		m_destroyedText.SetActive(value: false);
	}
}
