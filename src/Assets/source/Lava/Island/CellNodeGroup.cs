/*
 * Serialized list of the cell nodes gathered into one group.
 */
using UnityEngine;

public class CellNodeGroup : MonoBehaviour
{
    [Tooltip("Nodes belonging into this group")]
    public CellNode[] Nodes = EmptyArray<CellNode>.Value;
}
