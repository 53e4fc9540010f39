using System;

/// <summary>Flags of console commands and variables.</summary>
[Flags]
public enum ConFlags
{
    None = 0,
    ReadOnly = 1,
}

/// <summary>Kinds of console output; the console logs the kinds included and not excluded by its log masks.</summary>
[Flags]
public enum ConsoleLogType
{
    None = 0,
    Error = 1,
    Warning = 2,
    Info = 4,
    Debug = 8,
    ArgumentValue = 16,
    LogLevels = Error | Warning | Info | Debug,
}

/// <summary>Position of one argument in the text of a command line.</summary>
public struct ArgumentRange
{
    public int Index;
    public int Length;
}

/// <summary>Description of a command argument, shown in usage and errors.</summary>
public struct CommandArgInfo
{
    public string Name;

    public override string ToString() => Name;
}

/// <summary>Converter of a command argument and the value used when the argument is omitted.</summary>
public struct ConverterInfo<T>
{
    public ConConverter<T> Converter;
    public T DefaultValue;
}

/// <summary>Handler of a command receiving the raw arguments.</summary>
public delegate void CommandDelegate(in CommandArgs args);

/// <summary>Called after a console variable changed, with its previous value.</summary>
public delegate void ConVarChangedDelegate<T>(ConVar<T> variable, T oldValue);
