using System;

/// <summary>Arguments of TaskGoSurface and TaskGoUnderground.</summary>
[Flags]
public enum TaskGoFlags
{
	None = 0,
	/// <summary>The task is done only when the drillship has finished travelling, not as soon as it is on its way.</summary>
	Finish = 1,
}
