/*
 * Holds an inspector-assigned array of structure locations and exposes it as an ArrayReader.
 */
using UnityEngine;

public class StructureLocations : MonoBehaviour
{
    [NotNull, SerializeField] private StructureLocation[] m_spawners = EmptyArray<StructureLocation>.Value;

    public ArrayReader<StructureLocation> Spawners => m_spawners;
}
