using System;
using UnityEngine.Events;

/// <summary>Serialized event receiving a bool (e.g. whether a state holds).</summary>
[Serializable]
public class BoolEvent : UnityEvent<bool> { }
