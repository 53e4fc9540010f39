/*
 * Forces story progress by treating the first progression cave devices, ordered by their lava
 * source Index, as beaten and all others as intact.
 */
using System.Linq;
using UnityEngine;

public static class GameProgression
{
    public static void SetProgression(int progression)
    {
        var devices = Object.FindObjectsByType<CaveDeviceLaser>(FindObjectsSortMode.None)
            .OrderBy(s => s.LavaSource.Index).ToArray();

        for (int i = 0; i < devices.Length; i++)
        {
            // With three devices and progression 2, devices 0 and 1 get destroyed cranes and their
            // lava switched off, while device 2 gets Normal cranes and its lava on.
            var fix = i < progression;
            foreach (var crane in devices[i].Cranes)
            {
                crane.DeviceState = fix ? CaveCrane.State.Destroyed : CaveCrane.State.Normal;
            }

            var lavaSource = devices[i].LavaSource;
            if (lavaSource.IsSourceActive && fix)
            {
                lavaSource.Deactivate();
            }
            else if (!lavaSource.IsSourceActive && !fix)
            {
                lavaSource.SetSourceActive(true);
            }
        }
    }
}
