using System;
using UnityEngine;

/// <summary>
/// Static method of a mod assembly called at the given load stage (the mod's [RuntimeInitializeOnLoadMethod])
/// </summary>
[Serializable]
public struct ModRuntimeInitInfo
{
	public RuntimeInitializeLoadType LoadType;
	public string TypeName;
	public string MethodName;
}
