/*
 * Data component for a phonograph: current slot, on and random flags, normalized playback time.
 */
using UnityEngine;

public class DataPhonograph : DataComponent
{
    public int CurrentSlot;

    public bool IsOn;

    public bool PlayRandom;

    public float NormalizedTime;
}
