/*
 * Holds a serialized window name, exposed read-only as Window.
 */
using UnityEngine;

public class DefaultInventoryWindow : MonoBehaviour
{
    [NotNull, SerializeField] private string m_window;

    public string Window => m_window;
}
