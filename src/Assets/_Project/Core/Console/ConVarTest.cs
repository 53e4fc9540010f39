/*
 * Declares console commands as [ConCommand] static methods and console variables as static
 * readonly fields, for aliasing, echoing, nudging a variable, switching island state and reading
 * or setting the time scale. The methods report through Console_old.Log and act on ConBase
 * lookups, Island.Current and Unity's Time and QualitySettings.
 */
using System;
using System.Linq;
using UnityEngine;

[ConsolePreload]
public class ConVarTest
{
    /// <summary>
    /// This lets us alias a name to a full command
    /// </summary>
    [ConCommand("alias", "Creates command alias")]
    public static void CmdAlias(CharSpan commandName, CharSpan commands)
    {
        // Both spans are copied into strings because they index into the console's shared parse
        // buffers, which are reused after this command returns, and the lambda needs the text
        // later.
        string name = commandName.ToString();
        string commandLine = commands.ToString();
        // Arguments typed after the alias name are ignored. The stored line runs again through the
        // full parser, so it may hold several commands.
        CommandDelegate del = (in CommandArgs cmdArgs) => { Console_old.Execute(commandLine); };
        new ConCommandCustom(name, "Alias for: " + commandLine, ConFlags.None, del);
        Console_old.Log($"Created new command '{name}': {commandLine}");
    }

    // A simple demo function that just prints back the numbered arguments to the console 
    [ConCommand("echo", "Outputs arguments as text")]
    public static void CmdEcho(in CommandArgs args)
    {
        // Zero arguments print an empty line, one prints just that argument, and more fall back to
        // CommandArgs' own formatting.
        if (args.Count <= 0)
            Console_old.Log(string.Empty);
        else if (args.Count == 1)
            Console_old.Log(args[0].ToString());
        else Console_old.Log(args.ToString());
    }

    [ConCommand("incrementvar", "Increments variable")]
    public static void CmdIncrementVar(CharSpan cvar, float delta, float min = float.MinValue, float max = float.MaxValue)
    {
        ConVar con;
        if (!ConBase.TryGet(cvar, out con))
        {
            Console_old.Log($"Variable {cvar} not found");
            return;
        }

        float value = con.GetFloat();
        value += delta;
        // The new value is the current value plus delta, passed through MathUtil.Wrap with min and
        // max. With the defaults the bounds are the whole float range.
        value = MathUtil.Wrap(value, min, max);
        // SetFloat goes through the variable's converter and its typed SetValue. A ConFieldFloat
        // therefore still applies its own MinValue and MaxValue after the wrap, and a result equal
        // to the current value raises no event.
        con.SetFloat(value);
    }

    [ConCommand("g.islandState", "Sets island state")]
    public static void CmdSetIslandState(CharSpan newStateName)
    {
        if (Island.Current == null)
        {
            Console_old.Log("Game is not running");
            return;
        }
        
        // States are matched by name, and the index is used both to switch state and to echo the
        // stored name.
        int newStateIx = Island.Current.States.FindIndex(s => s.name == newStateName);
        if(newStateIx < 0)
        {
            Console_old.Log("Invalid state name, valid states: " + Island.Current.States.Select(s => s.name).JoinString(", "));
            return;
        }

        Island.Current.SetState(newStateIx);
        Console_old.Log("Set state to: " + Island.Current.States[newStateIx].name, ConsoleLogType.Info);
    }

    [ConCommand("g.ts", "Sets time scale")]
    public static void CmdSetTimeScale(float? timeScale = null)
    {
        // With no argument the current scale is only reported. A value set here goes straight to
        // Time.timeScale, without the 0..20 clamp or the ValueChanged event of g.timeScale below.
        if (timeScale != null)
        {
            Time.timeScale = timeScale.Value;
            Console_old.Log($"Set time scale to: {timeScale.Value}");
        }
        else
        {
            Console_old.Log($"Time scale is: {Time.timeScale}");
        }
    }

    public static readonly ConFieldFloat CogSpeed = new ConFieldFloat("ai.cogSpeed", 1f, ConFlags.ReadOnly, "Base speed of cogs", 0f, 20f);
    public static readonly ConFieldFloat Fov = new ConFieldFloat("fov", 75f, ConFlags.ReadOnly, "Field of view", 60f, 110f);
    public static readonly ConFieldInt Fps = new ConFieldInt("fps", 0, ConFlags.ReadOnly, "Fps display, 0 = off, 1 = immediate, 2 = average over last second", 0, 2);
    public static readonly ConFieldBool Hud = new ConFieldBool("hud", true, ConFlags.ReadOnly, "Display hud");
    public static readonly ConFieldFloat HudScale = new ConFieldFloat("hudScale", 1f, ConFlags.ReadOnly, "Hud scale", 0.25f, 4f);
    public static readonly ConFieldBool Crosshair = new ConFieldBool("crosshair", true, ConFlags.ReadOnly, "Show crosshair");
    public static readonly ConFieldInt AutoSave = new ConFieldInt("autosave", 5, ConFlags.ReadOnly, "Autosave in minutes, 0 = disabled", 0, 120);
    /// <summary>
    /// No min or max is passed, so SetValue clamps against the full int range and values reach
    /// QualitySettings as typed.
    /// </summary>
    public static readonly ConPropertyInt RenderQualityProp = new ConPropertyInt("r.quality", 3, ConFlags.None, "Render quality profile, 0 = very low, 5 = ultra", () => QualitySettings.GetQualityLevel(), v => QualitySettings.SetQualityLevel(v));
    /// <summary>
    /// Writes go to Time.timeScale after ConPropertyFloat.SetValue clamps them to 0..20.
    /// </summary>
    public static readonly ConPropertyFloat TimeScaleProp = new ConPropertyFloat("g.timeScale", 1f, ConFlags.None, "The scale at which the time is passing", () => Time.timeScale, v => Time.timeScale = v, 0f, 20f);
}
