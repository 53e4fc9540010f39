using System;
using UnityEngine.Events;

/// <summary>Serialized event receiving a float (e.g. a slider value).</summary>
[Serializable]
public class FloatEvent : UnityEvent<float> { }
