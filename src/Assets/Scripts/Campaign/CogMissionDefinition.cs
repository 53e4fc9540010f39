/*
 * Asset base type that builds a CogMissionRuntime bound to a given CogMissionArea.
 */
using UnityEngine;

public abstract class CogMissionDefinition : ScriptableObject
{
    public abstract CogMissionRuntime CreateRuntime(CogMissionArea area);
}
