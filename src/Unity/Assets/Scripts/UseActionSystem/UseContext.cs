using UnityEngine.Networking;
using UnityEngine;

/// <summary>
/// Simple use action provider.
/// </summary>
public class UseContext : NetworkActionBehaviour
{
    public override UseActionList Actions => UseActionList.Empty;
}
