/*
 * Checks for Ctrl plus backquote at the start of each update and toggles the console UI, but only
 * in dev mode or the editor. Init hooks the check after the first scene loads. Enable removes the
 * handler before adding it, so repeated calls leave one subscription. Disable unhooks it.
 */
using UnityEngine;

public static class ConsoleSwitchInput
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Init()
    {
        ApplicationCallbacks.BeginUpdate += ApplicationCallbacks_BeginUpdate;
    }

    public static void Enable()
    {
        ApplicationCallbacks.BeginUpdate -= ApplicationCallbacks_BeginUpdate;
        ApplicationCallbacks.BeginUpdate += ApplicationCallbacks_BeginUpdate;
    }

    public static void Disable()
    {
        ApplicationCallbacks.BeginUpdate -= ApplicationCallbacks_BeginUpdate;
    }
    
    static void ApplicationCallbacks_BeginUpdate()
    {
        if (DevMode.EnabledOrEditor && Input.GetKeyDown(KeyCode.BackQuote)) 
        {
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
            {
                ConsoleUiSwitch<ConsoleUi>.Toggle();
            }
        }
    }
}
