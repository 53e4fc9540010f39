using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>Serialized event receiving a game object (e.g. the user of an object).</summary>
[Serializable]
public class GameObjectEvent : UnityEvent<GameObject> { }
