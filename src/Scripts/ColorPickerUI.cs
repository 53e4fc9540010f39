/*
 * Edits an HDR color through hue, saturation, value and metalness sliders, storing metalness in
 * the color's alpha channel. SetColor pushes a color into the sliders without raising their
 * events, while any slider change runs UpdateColor, which rebuilds the color and hands it to the
 * callback given to Show. The value slider is split in two: its lower half maps linearly to
 * brightness 0..1 and its upper half maps logarithmically up to m_maxValue. Cancel and PasteColor
 * also report their changes through the same callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ColorPickerUI : MonoBehaviour
{
	[NotNull]
	[SerializeField] private Image m_preview;
	
	[NotNull]
	[SerializeField] private Slider m_hue;

	[NotNull]
	[SerializeField] private Slider m_saturation;

	[NotNull]
	[SerializeField] private Slider m_value;

	[NotNull]
	[SerializeField] private Slider m_metalness;

	[SerializeField, Tooltip("Maximum allowed value for HSV (max emissivity)")]
	private float m_maxValue = 100.0f;

	[SerializeField]
	private float m_valueLogScaleBase = 10;

	[NotNull]
	[SerializeField] private GameObject m_metalnessText;

	[NotNull]
	[SerializeField] private GameObject m_alphaText;
	
	private Color m_originalColor;
	private Color m_color;
	private Action<Color> m_colorCallback;

	public Color Color
	{
		get => m_color;
		set => SetColor(value);
	}

	public float Value
	{
		get
		{
			float h, s, v;
			Color.RGBToHSV(m_color, out h, out s, out v);
			return v;
		}
	}

	private void Awake()
	{
		// Every slider funnels into UpdateColor, so all four are re-read together whenever any one
		// moves.
		this.m_hue.onValueChanged.AddListener(v => UpdateColor());
		this.m_saturation.onValueChanged.AddListener(v => UpdateColor());
		this.m_value.onValueChanged.AddListener(v => UpdateColor());
		this.m_metalness.onValueChanged.AddListener(v => UpdateColor());
	}

	private void OnDisable()
	{
		// Dropping the callback here means slider events after the picker hides cannot reach a
		// caller that has finished with it.
		m_colorCallback = null;
	}

	public void Show(Color color, bool useAlpha, RectTransform context, Action<Color> callback)
	{
		Show(color, useAlpha, Vector2.zero, callback);
	}

	public void Show(Color color, bool useAlpha, Vector2 position, Action<Color> callback)
	{
		m_originalColor = color;
		SetColor(color);
		gameObject.SetActive(true);
		m_metalnessText.SetActive(!useAlpha);
		m_alphaText.SetActive(useAlpha);
		m_colorCallback = callback;
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}

	public void Cancel()
	{
		// The callback fires only if the color was changed, so cancelling an untouched picker
		// stays silent.
		if (m_color != m_originalColor)
		{
			SetColor(m_originalColor);
			m_colorCallback?.Invoke(m_color);
		}

		gameObject.SetActive(false);
	}

	public void CopyColor()
	{
		GUIUtility.systemCopyBuffer = JsonUtility.ToJson(Color);
	}

	public void PasteColor()
	{
		// Any exception from parsing the clipboard text is swallowed before SetColor runs, leaving
		// the color and callback untouched.
		try
		{
			SetColor(JsonUtility.FromJson<Color>(GUIUtility.systemCopyBuffer));
			m_colorCallback?.Invoke(m_color);
		}
		catch
		{
		}
	}

	private void SetColor(Color value)
	{
		m_color = value;
		Color.RGBToHSV(value, out var h, out var s, out var v);

		m_hue.SetValueWithoutNotify(h);
		m_saturation.SetValueWithoutNotify(s);
		// Brightness above 1 is mapped onto the upper half of the slider; for example, with max
		// 100 and base 10, a value of 10 lands at 0.75 of the range.
		m_value.SetValueWithoutNotify(Mathf.Lerp(m_value.minValue, m_value.maxValue, NormalizeValue(v)));
		m_metalness.SetValueWithoutNotify(value.a);

		m_preview.color = GetPreviewColor(m_color);
	}

	private void UpdateColor()
	{
		var col = Color.HSVToRGB(m_hue.value, m_saturation.value, CalculateAbsoluteValue(m_value.normalizedValue));
		col.a = m_metalness.value;

		if (m_color != col)
		{
			m_color = col;
			m_colorCallback?.Invoke(m_color);
		}

		m_preview.color = GetPreviewColor(m_color);
	}

	public static Color GetPreviewColor(Color color)
	{
		Color.RGBToHSV(color, out var h, out var s, out var v);
		// Clamping V to 1 shows HDR colors at full brightness, and .gamma converts the linear
		// color for display.
		return Color.HSVToRGB(h, s, Mathf.Clamp01(v)).gamma;
	}

	private float NormalizeValue(float absoluteValue)
	{
		if (absoluteValue <= 1.0f)
		{
			return absoluteValue * 0.5f;
		}

		// Example with base 10 and max 100: log(10)/log(100) = 0.5, giving 0.5 + 0.25 = 0.75;
		// values at or above max clamp to 1.
		return 0.5f + Mathf.Clamp01(Mathf.Log(absoluteValue, m_valueLogScaleBase) / Mathf.Log(m_maxValue, m_valueLogScaleBase)) * 0.5f;
	}

	private float CalculateAbsoluteValue(float normalizedValue)
	{
		if (normalizedValue <= 0.5f)
		{
			return normalizedValue * 2.0f;
		}

		// Inverse of NormalizeValue: 0.75 gives 10^((0.25)*2*2) = 10, and 1.0 gives m_maxValue.
		return Mathf.Pow(m_valueLogScaleBase, (normalizedValue - 0.5f) * 2.0f * Mathf.Log(m_maxValue, m_valueLogScaleBase));
	}
}
