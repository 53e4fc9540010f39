/*
 * Ragdoll data: a QTransform per named body and the set of broken joint names.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataRagdoll : DataComponent
{
    public Dictionary<string, QTransform> Bodies = new Dictionary<string, QTransform>();
    public HashSet<string> BrokenJoints = new HashSet<string>();
}
