/*
 * Adds no members, so it acts exactly like AliveActivation.
 */
using UnityEngine;

public class ConnectedAndAliveActivation : AliveActivation
{
}
