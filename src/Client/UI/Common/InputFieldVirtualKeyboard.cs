/*
 * Lets a gamepad user on Steam edit a TMP input field through Steam's on-screen keyboards. While
 * Steam is initialized, Update checks each frame whether the field is interactable and selected.
 * If so, it watches the UI submit action and an alternative action; one opens the floating
 * keyboard and the other the fullscreen one, depending on m_useFullscreenAsPrimary and
 * m_keyboardMode. m_hasFloatingInput records a shown floating keyboard so it can be dismissed when
 * focus leaves. The fullscreen keyboard blocks input through EnableGameInput until Steam reports
 * dismissal to OnTextSubmit.
 */
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

public class InputFieldVirtualKeyboard : MonoBehaviour
{
    public enum Mode
    {
        Any,
        Floating,
        Fullscreen
    }

	[SerializeField]
	private InputComponent    m_inputComponent;

	[SerializeField]
	private CanvasGroup       m_canvasGroup;

	[NotNull]
	[SerializeField]
	private TMP_InputField    m_inputField;

	[NotNull]
	[SerializeField]
	private TMP_Text          m_label;

	[SerializeField]
	[FormerlySerializedAs( "m_fullscreenInput" )]
	private InputActionReference    m_alternativeInput;

	[SerializeField]
	private bool              m_useFullscreenAsPrimary = true;

	[SerializeField]
	private Mode              m_keyboardMode;

    [SerializeField]
    private UnityEngine.Events.UnityEvent m_onSubmit;

	private bool m_hasFloatingInput;

	[Validate("If UI is spawnable UiScreen, assign it's InputComponent, otherwise assign it's CanvasGroup")]
	protected bool IsCanvasGroupValid => m_inputComponent != null || m_canvasGroup != null;

	[Validate("InputComponent should be disabled in default state.")]
	protected bool IsInputComponentDisabled => m_inputComponent == null || !m_inputComponent.enabled;

	private void Reset()
	{
		// When the component is reset in the editor, this picks up an input field on the same
		// GameObject.
		TryGetComponent(out m_inputField);
	}

	private void OnDisable()
	{
		// Restores input on disable so a keyboard left open does not leave the canvas group
		// non-interactable.
		HideFloatingKeyboard();
		EnableGameInput(true);
	}

	private void Update()
	{
		if (Steam.IsInitialized)
		{
			// Steam is initialized = we are on steam, assume we might use gamepad to open virtual keyboard.
			if (m_inputField.IsInteractable() && EventSystem.current.currentSelectedGameObject == m_inputField.gameObject)
			{
				// Only the Input System UI module exposes the submit action needed here; with any
				// other module the keyboard is hidden.
				if (EventSystem.current.currentInputModule is InputSystemUIInputModule inputSystemModule)
				{
					// Submit is the primary trigger. For example, with m_useFullscreenAsPrimary
					// true it requests fullscreen (floating false), and the alternative action
					// requests floating.
					OpenKeyboard(inputSystemModule.submit, !m_useFullscreenAsPrimary);
					OpenKeyboard(m_alternativeInput, m_useFullscreenAsPrimary);
					// Returning here skips the hide below, so a floating keyboard stays up while
					// the field remains selected.
					return;
				}
			}
			HideFloatingKeyboard();
		}
	}

	private void HideFloatingKeyboard()
	{
		if (m_hasFloatingInput && Steam.IsInitialized)
		{
			SteamUtils.DismissFloatingGamepadTextInput();
			// The flag is cleared before input is restored, so later calls do nothing until a new
			// floating keyboard is shown.
			m_hasFloatingInput = false;
			EnableGameInput(true);
		}
	}

	private void OpenKeyboard(InputAction action, bool floating)
	{
		if (action != null && action.triggered)
		{
			// Only gamepad or joystick presses open a Steam keyboard; keyboard and mouse submits
			// fall through untouched.
			if (action.activeControl.device is Gamepad || action.activeControl.device is Joystick)
			{
				// With Mode.Any the requested kind is used. Fullscreen mode forces fullscreen for
				// both actions, and Floating mode forces floating for both.
				if (floating ? m_keyboardMode != Mode.Fullscreen : m_keyboardMode == Mode.Floating)
				{
					var steamInputMode       = EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeSingleLine;
					if(m_inputField.contentType == TMP_InputField.ContentType.EmailAddress)
						steamInputMode = EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeEmail;
					else if(m_inputField.contentType == TMP_InputField.ContentType.IntegerNumber || m_inputField.contentType == TMP_InputField.ContentType.DecimalNumber)
						steamInputMode = EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeNumeric;
					else if(m_inputField.multiLine)
						steamInputMode = EFloatingGamepadTextInputMode.k_EFloatingGamepadTextInputModeModeMultipleLines;

					RectInt inputRect = GetInputFieldScreenRect();
					// Storing Steam's result means HideFloatingKeyboard only dismisses a keyboard
					// that actually opened.
					m_hasFloatingInput = SteamUtils.ShowFloatingGamepadTextInput(steamInputMode, inputRect.x, inputRect.y, inputRect.width, inputRect.height);
				}
				else
				{
					var steamInputMode       = m_inputField.contentType == TMP_InputField.ContentType.Password ? EGamepadTextInputMode.k_EGamepadTextInputModePassword : EGamepadTextInputMode.k_EGamepadTextInputModeNormal;
					var steamLineMode        = m_inputField.multiLine ? EGamepadTextInputLineMode.k_EGamepadTextInputLineModeMultipleLines : EGamepadTextInputLineMode.k_EGamepadTextInputLineModeSingleLine;
					// A character limit of zero or less sets no cap in TMP, so Steam is given
					// 65536 instead.
					var characterLimit       = m_inputField.characterLimit <= 0 ? 65536u : (uint)m_inputField.characterLimit;

					if (SteamUtils.ShowGamepadTextInput(steamInputMode, steamLineMode, m_label.text, characterLimit, m_inputField.text))
					{
						EnableGameInput(false);
						// Input is blocked and the dismissal handler registered only when Steam
						// confirms the keyboard opened, so a failed call leaves input unchanged.
						SteamUtility.SetNextGamepadTextInputHandler(OnTextSubmit);
					}
				}
			}
		}
	}

	private void OnTextSubmit(GamepadTextInputDismissed_t param)
	{
		EnableGameInput(true);
		// Text is written only when the user submitted and the text could be read back; a cancel
		// just restores input.
		if (param.m_bSubmitted && SteamUtils.GetEnteredGamepadTextInput(out var text, param.m_unSubmittedText))
		{
			m_inputField.text = text;
			m_onSubmit.Invoke();
		}
	}

	private RectInt GetInputFieldScreenRect()
	{
		Bounds inputFieldBoundsWorld = m_inputField.transform is RectTransform rectTransfrom ? rectTransfrom.GetWorldBounds() : new Bounds(m_inputField.transform.position, Vector3.zero);
		// The rect's y is flipped by subtracting the top edge from Screen.height. For example,
		// height 1080 and max.y 300 give y = 780.
		return new RectInt((int)inputFieldBoundsWorld.min.x, Screen.height - (int)inputFieldBoundsWorld.max.y, (int)inputFieldBoundsWorld.size.x, (int)inputFieldBoundsWorld.size.y);
	}

	private void EnableGameInput(bool enable)
	{
		if (m_inputComponent != null)
		{
			// The InputComponent is switched opposite to the canvas group: blocking game input
			// enables the InputComponent and makes the canvas group non-interactable.
			m_inputComponent.enabled = !enable;
		}

		if (m_canvasGroup != null)
		{
			m_canvasGroup.interactable = enable;
		}
	}
}
