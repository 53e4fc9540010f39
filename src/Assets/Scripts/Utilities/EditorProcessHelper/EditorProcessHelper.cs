/*
 * Stores a prefs key and a process name; Assign, Exit and Kill do nothing, and
 * TryGetRunningProcess always returns false with a null process.
 */
using System.Diagnostics;

public struct EditorProcessHelper
{
    public readonly string PrefsKey;
    public readonly string ProcessName;

    public EditorProcessHelper(string prefsKey, string processName)
    {
        this.PrefsKey = prefsKey;
        this.ProcessName = processName;
    }

    public void Assign(int processId)
    {
    }

    public bool TryGetRunningProcess(out Process process)
    {
        process = null;
        return false;
    }

    public void Exit(int timeoutMs)
    {
    }

    public void Kill()
    {
    }
}
