#if LTX_WITH_INPUT_SYSTEM

using System;
using System.Text;
using UnityEngine.InputSystem;

public class TaskArgumentFormatterToolBinding : TaskArgumentFormatter
{
	const string StyleHighlight = "QuestInputHighlight";
	const string StyleNormal = "QuestInput";

	public override bool TryWriteArgument(in TaskActionArgument data, FormatArgs format, StringBuilder result)
	{
		if (format.Raw.Length != 1 || !TryParseFormat(format.Raw[0], out ModeFlags mode))
			return false;

		var input = Player.Local.TryGetComponentSafe<ToolbarInput>();

		if (input && data.Definition == input.HandComputerItem)
		{
			// Hand computer binding
			WriteAction(input, input.HandComputerAction, mode, result);
			return true;
		}

		// Equipment item
		if (data.Definition is ToolItemDefinition item)
		{
			// Try to find item in the local player's toolbar
			int index = Player.Local.TryGetComponentSafe<ToolbarConfig>(out var config) ? config.Slots.IndexOf(item) : -2;
			WriteToolbarBinding(input, index, mode, result);
			return true;
		}

		if (data.Definition is ComputerAppItem appItem)
		{
			// Try to find item in the local player's hand computer
			int index = Player.Local.TryGetComponentSafe<HandComputerConfig>(out var config) ? config.Slots.IndexOf(appItem) : -2;
			WriteToolbarBinding(input, index, mode | ModeFlags.ComputerApp, result);
			return true;
		}

		result.Append("-invalid-definition-");
		return true;
	}

	private bool TryParseFormat(char format, out ModeFlags mode)
	{
		switch (format)
		{
			case 'E': mode = ModeFlags.Highlight | ModeFlags.Equip; return true;
			case 'e': mode = ModeFlags.Equip; return true;
			case 'U': mode = ModeFlags.Highlight; return true;
			case 'u': mode = ModeFlags.None; return true;
			default: mode = ModeFlags.None; return false;
		}
	}

	private static void WriteToolbarBinding(ToolbarInput input, int slotIndex, ModeFlags mode, StringBuilder result)
	{
		if (input == null || slotIndex == -2)
		{
			result.Append('-');
			return;
		}

		if (slotIndex < 0)
		{
			// Item not found in toolbar
			if ((mode & ModeFlags.Equip) != 0)
			{
				result.Append("-item-not-on-toolbar-");
			}
			else
			{
				WriteActionsPreviousNext(input, mode, result);
			}

			return;
		}

		if (!TryGetAction(input, slotIndex, out var action))
		{
			result.Append("-invalid-slot-");
			return;
		}

		if (!TryGetBinding(action, out var binding))
		{
			WriteActionsPreviousNext(input, mode, result);
			return;
		}

		WriteBindings(binding, GetEmptyHands(input, mode), default, mode, result);
	}

	private static InputBindingTextPreprocessor.ActionInfo GetEmptyHands(ToolbarInput input, ModeFlags mode)
	{
		return (mode & (ModeFlags.Equip | ModeFlags.ComputerApp)) != 0
			? default
			: InputBindingTextPreprocessor.ShortInput.GetBinding(input.EmptyHandsAction);
	}

	private static bool TryGetAction(ToolbarInput input, int slotIndex, out InputAction action)
	{
		action = input.SlotInputActions.At(slotIndex);
		return action != null;
	}

	private static bool TryGetBinding(InputAction action, out InputBindingTextPreprocessor.ActionInfo binding)
	{
		binding = InputBindingTextPreprocessor.ShortInput.GetBinding(action);
		return binding.Count > 0;
	}

	private static void WriteActionsPreviousNext(ToolbarInput input, ModeFlags mode, StringBuilder result)
	{
		WriteBindings(
			GetEmptyHands(input, mode),
			InputBindingTextPreprocessor.ShortInput.GetBinding(input.PreviousToolAction),
			InputBindingTextPreprocessor.ShortInput.GetBinding(input.NextToolAction),
			mode,
			result);
	}

	private static void WriteAction(ToolbarInput input, InputAction action, ModeFlags mode, StringBuilder result)
	{
		WriteBindings(
			InputBindingTextPreprocessor.ShortInput.GetBinding(action),
			GetEmptyHands(input, mode),
			default,
			mode,
			result);
	}

	private static void WriteBindings(
		InputBindingTextPreprocessor.ActionInfo binding0, InputBindingTextPreprocessor.ActionInfo binding1, InputBindingTextPreprocessor.ActionInfo binding2,
		ModeFlags mode, StringBuilder result)
	{
		string style = (mode & ModeFlags.Highlight) != 0 ? StyleHighlight : StyleNormal;
		bool isFirstBinding = true;

		WriteBinding(binding0, style, ref isFirstBinding, result);
		WriteBinding(binding1, style, ref isFirstBinding, result);
		WriteBinding(binding2, style, ref isFirstBinding, result);

		if (isFirstBinding)
			result.Append(binding0.Text ?? binding1.Text ?? binding2.Text);
	}

	private static void WriteBinding(InputBindingTextPreprocessor.ActionInfo binding, string style, ref bool isFirstBinding, StringBuilder result)
	{
		if (binding.Count <= 0)
			return;

		if (isFirstBinding)
			isFirstBinding = false;
		else
			result.Append(InputBindingTextPreprocessor.ShortInput.Formatter.BindingLastJoin);

		result.Append("<style=\"").Append(style).Append("\">");
		result.Append(binding.Text);
		result.Append("</style>");
	}

	[Flags]
	private enum ModeFlags
	{
		/// <summary>
		/// Plain binding display.
		/// Showed as 'u'.
		/// </summary>
		None = 0,
		/// <summary>
		/// Combines empty hands and tool bindings to display "Select or switch to X" text.
		/// Showed as 'e'.
		/// </summary>
		Equip = 1 << 0,
		/// <summary>
		/// Use 'highlight' rich text style.
		/// Showed as 'U'.
		/// </summary>
		Highlight = 1 << 1,
		/// <summary>
		/// Looks for actions of a computer app instead of equipment. Doesn't have separate formatting flag.
		/// </summary>
		ComputerApp = 1 << 2,
	}
}
#endif
