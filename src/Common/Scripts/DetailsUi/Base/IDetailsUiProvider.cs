using UnityEngine;

/// <summary>Object that shows details when the player points at it: the details UI prefab and the component it shows.</summary>
public interface IDetailsUiProvider
{
    DetailsUi Prefab { get; }
    Component Target { get; }
}
