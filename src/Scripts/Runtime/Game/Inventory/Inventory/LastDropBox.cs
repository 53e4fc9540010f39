/*
 * Holds a DropCrate reference that other code sets and reads, and does nothing else.
 */
using UnityEngine;

public class LastDropBox : MonoBehaviour
{
    private DropCrate m_lastDrop;

    public DropCrate LastDropInventory
    {
        get => m_lastDrop;
        set => m_lastDrop = value;
    }
}
