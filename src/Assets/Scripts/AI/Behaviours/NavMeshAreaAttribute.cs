using UnityEngine;

/// <summary> Marks an int field as the index of a NavMesh area. </summary>
public class NavMeshAreaAttribute : PropertyAttribute
{
}

/// <summary> Marks an int field as a mask of NavMesh areas. </summary>
public class NavMeshAreaMaskAttribute : PropertyAttribute
{
}

/// <summary> Marks an int field as the id of a NavMesh agent type. </summary>
public class NavMeshAgentIdAttribute : PropertyAttribute
{
}
