/*
 * Asset that stores one serialized ProducerFinderData instance for editing.
 */
using UnityEngine;

public class ProducerFinder : ScriptableObject
{
    [SerializeField]
    public ProducerFinderData Data;
}
