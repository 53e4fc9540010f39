using System;
using UnityEngine;

/// <summary>
/// A colour set by the player, as data a content patch may carry (the patcher binds it by its plain type name)
/// </summary>
[Serializable]
public class DataUserColor : Data
{
}
