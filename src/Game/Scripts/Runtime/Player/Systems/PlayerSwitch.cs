/*
 * At Start, activates the Local set if this object is Player.Local, else the Remote set; on
 * destroy, deactivates both. GameObject entries are activated, Behaviour entries enabled, others
 * ignored.
 */
using System;
using UnityEngine;

public class PlayerSwitch : MonoBehaviour
{
    [Tooltip("Objects and components active for local player")]
    public UnityEngine.Object[] Local;

    [Tooltip("Objects and components active for remote players")]
    public UnityEngine.Object[] Remote;

    private void Start()
    {
        EnablePlayer(enable: true, isLocal: Player.Local == gameObject);
    }

    private void OnDestroy()
    {
        // With enable false both masks come out false, so isLocal does not matter here.
        EnablePlayer(enable: false, isLocal: true);
    }

    private void EnablePlayer(bool enable, bool isLocal)
    {
        Enable(Local, enable & isLocal);
        Enable(Remote, enable & !isLocal);
    }

    private static void Enable(UnityEngine.Object[] objects, bool enable)
    {
        foreach (var obj in objects)
        {
            Enable(obj, enable);
        }
    }
    
    private static void Enable(UnityEngine.Object obj, bool enable)
    {
        // The null check skips destroyed Unity objects, which still pass the type test.
        if (obj is GameObject go && go != null)
        {
            go.SetActive(enable);
        }
        else if (obj is Behaviour behaviour && behaviour != null)
        {
            behaviour.enabled = enable;
        }
    }
}
