using System.Collections.Generic;
using Rock.Text;
using UnityEngine;

/// <summary>
/// Determines which item tutorials are gonna be unlocked after picking up new items.
/// </summary>
public class ItemTutorialHandler : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private ItemMemory m_itemMemory;
    
    private Dictionary<ItemDefinition, ItemTutorial> m_allItemTutorials = new Dictionary<ItemDefinition, ItemTutorial>(32);
    
    private void Start()
    {
        m_allItemTutorials.Clear();
        ArraySlice<ItemTutorial> allItemTutorials = RuntimeAssetDatabase.Get<ItemTutorial>();
        foreach (var itemTutorial in allItemTutorials)
        {
            if (!m_allItemTutorials.TryAdd(itemTutorial.Item, itemTutorial))
            {
                Debug.LogErrorFormat("Duplicate tutorials detected: {0} and {1}", m_allItemTutorials[itemTutorial.Item].name, itemTutorial.name);
            }
        }
        
        m_itemMemory.ItemAdded += OnItemFound;
    }

    private void OnItemFound(ItemDefinition item)
    {
        if (m_allItemTutorials.TryGetValue(item, out ItemTutorial tutorial))
        {
            EnabledHelpPages.Instance.AddPageServer(tutorial.name, false, EnabledHelpPages.OpenHelpMode.Always);
        }
    }
}
