/*
 * Asset that bundles recipes with the items that unlock them, created from the Game asset menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Recipe Unlock Group")]
public class RecipeUnlockGroup : Definition
{
    [Tooltip("Recipes to unlock")]
    public Recipe[] Recipes = EmptyArray<Recipe>.Value;
    
    [Tooltip("Items unlocking the recipe (any item from list is enough)")]
    public ItemDefinition[] Items = EmptyArray<ItemDefinition>.Value;
}
