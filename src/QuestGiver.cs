/*
 * Component exposing an NPC display name configured in the inspector.
 */
using UnityEngine;

public class QuestGiver : MonoBehaviour
{
    public string Name => m_name;
    [SerializeField] private string m_name = "NPC name";
}
