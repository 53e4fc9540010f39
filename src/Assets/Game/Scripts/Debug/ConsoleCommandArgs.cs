/// <summary>Arguments of a console command; the first one is the command name.</summary>
public struct ConsoleCommandArgs
{
    public string[] Args;
}

/// <summary>Handler of a console command.</summary>
public delegate void ConsoleCommandDelegate(ConsoleCommandArgs args);
