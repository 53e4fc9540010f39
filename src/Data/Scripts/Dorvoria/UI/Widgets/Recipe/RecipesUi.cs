/*
 * Pushes the Recipes list into the slot collection on enable and again every frame, so changes to
 * the list show without an explicit refresh.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;

public class RecipesUi : MonoBehaviour
{
    [SerializeField] private ItemCollection<Recipe> m_slots;
    
    private ListReader<Recipe> m_recipes = ListReader<Recipe>.Empty;

    public ListReader<Recipe> Recipes
    {
        get => m_recipes;
        // A null list becomes the empty one.
        set => m_recipes = value.IsNull ? ListReader<Recipe>.Empty : value;
    }

    private void OnEnable()
    {
        Refresh();
    }

    private void Update()
    {
        Refresh();
    }

    private void Refresh()
    {
        m_slots.SetData(m_recipes.GetEnumerator());
    }
}
