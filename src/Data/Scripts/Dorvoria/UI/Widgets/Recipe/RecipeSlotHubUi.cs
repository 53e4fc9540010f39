/*
 * Adds the given amount of the sibling slot's recipe to the factory hub.
 */
using JetBrains.Annotations;
using UnityEngine;

public class RecipeSlotHubUi : MonoBehaviour
{
    [NotNull]
    [SerializeField] private FactoryHubUi m_hubUi;
    [NotNull]
    [SerializeField] private RecipeSlotUi m_recipeSlotUi;

    public void AddRecipe(int amount)
    {
        m_hubUi.AddRecipe(m_recipeSlotUi.Recipe, amount);
    }
}
